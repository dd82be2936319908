/*
 * Turns a tree of Metadata entries into a WPF view built in code. Each level becomes a ListView
 * whose rows are either a name/text pair or an expander holding the next level.
 * CreateExpanderSerieFromMetadata recurses through each entry's Data children, so the view is as
 * deep as the metadata. The conversion is one-way.
 */
using System;
using System.Linq;
using Seldanor.View.GUI.Utilities;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using Seldanor.View.Domain.Session;

namespace Seldanor.View.GUI.Converters
{
    public sealed class MetadataToExpanderConverter : IValueConverter
    {
        /// <summary>
        /// A value that is not a sequence of Metadata yields an empty view.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var metaData = value as IEnumerable<Metadata> ?? Enumerable.Empty<Metadata>();
            return CreateExpanderSerieFromMetadata(metaData);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds one level. For an entry "Camera" whose Data holds "Model" and "Lens", the result
        /// is one row: an expander headed "Camera" whose content is a nested ListView with two
        /// name/value rows.
        /// </summary>
        private static FrameworkElement CreateExpanderSerieFromMetadata(IEnumerable<Metadata> metadata)
        {
            // Item containers are made non-focusable so the rows cannot take keyboard focus.
            var style = new Style { Setters = { new Setter(UIElement.FocusableProperty, false) } };
            // An alpha of 1 out of 255 leaves the light grey almost fully transparent.
            var listView = new ListView { Background = new SolidColorBrush(Color.FromArgb(1, 242, 242, 242)),
                                          BorderThickness = new Thickness(0), 
                                          HorizontalContentAlignment = HorizontalAlignment.Stretch,
                                          ItemContainerStyle = style };

            foreach (var data in metadata)
            {
                // Entries with children become expanders, and only leaf entries show their Text.
                if (data.Data.Any())
                {
                    var subExpander = new CustomExpander();
                    var headerPanel = new DockPanel { Margin = new Thickness(15, 0, 0, 0) };

                    var header = new TextBlock { Text = data.Name, TextAlignment = TextAlignment.Left, FontSize = 11 };
                    headerPanel.Children.Add(header);

                    subExpander.Header = headerPanel;
                    subExpander.Content = CreateExpanderSerieFromMetadata(data.Data);
                    listView.Items.Add(subExpander);
                }
                else
                {
                    var dockpanel = new DockPanel { Margin = new Thickness(15, 0, 0, 0) };
                    var key = new TextBlock { Text = data.Name, TextAlignment = TextAlignment.Left, FontSize = 11 };
                    dockpanel.Children.Add(key);
                    // As the last child of the DockPanel, the value fills the remaining width, so
                    // right alignment places it at the row's right edge, 25 units in.
                    var value = new TextBlock { FontSize = 11, Text = data.Text, TextAlignment = TextAlignment.Right, Margin = new Thickness(0, 0, 25, 0) };
                    dockpanel.Children.Add(value);

                    listView.Items.Add(dockpanel);
                }
            }

            return listView;
        }
    }
}
