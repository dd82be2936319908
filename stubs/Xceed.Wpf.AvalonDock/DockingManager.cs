// Stand-in for the docking library Xceed.Wpf.AvalonDock: the documents are shown as the tabs of
// one tab control, each with a close button. Nothing docks or floats, so the layout's floating
// windows stay empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Controls")]

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Hosts the items of <see cref="DocumentsSource"/> as documents. <see cref="ActiveContent"/> is
    /// the item of the selected document and <see cref="LayoutItemTemplate"/> shows an item. Each
    /// document has a <see cref="LayoutItem"/> (styled by <see cref="LayoutItemContainerStyle"/>)
    /// that gives its tab title and close command.
    /// </summary>
    public class DockingManager : TabControl
    {
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(
            "DocumentsSource", typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).ItemsSource = (IEnumerable)e.NewValue));

        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register(
            "ActiveContent", typeof(object), typeof(DockingManager),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DockingManager)d).SelectedItem = e.NewValue));

        public static readonly DependencyProperty LayoutItemTemplateProperty = DependencyProperty.Register(
            "LayoutItemTemplate", typeof(DataTemplate), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).ContentTemplate = (DataTemplate)e.NewValue));

        public static readonly DependencyProperty LayoutItemContainerStyleProperty = DependencyProperty.Register(
            "LayoutItemContainerStyle", typeof(Style), typeof(DockingManager));

        public DockingManager()
        {
            Layout = new LayoutRoot();
        }

        public LayoutRoot Layout { get; }

        /// <summary>
        /// The windows of floating documents; always empty here.
        /// </summary>
        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows => Enumerable.Empty<LayoutFloatingWindowControl>();

        public IEnumerable DocumentsSource
        {
            get { return (IEnumerable)GetValue(DocumentsSourceProperty); }
            set { SetValue(DocumentsSourceProperty, value); }
        }

        public object ActiveContent
        {
            get { return GetValue(ActiveContentProperty); }
            set { SetValue(ActiveContentProperty, value); }
        }

        public DataTemplate LayoutItemTemplate
        {
            get { return (DataTemplate)GetValue(LayoutItemTemplateProperty); }
            set { SetValue(LayoutItemTemplateProperty, value); }
        }

        public Style LayoutItemContainerStyle
        {
            get { return (Style)GetValue(LayoutItemContainerStyleProperty); }
            set { SetValue(LayoutItemContainerStyleProperty, value); }
        }

        /// <summary>
        /// Raised when the divider between two panes has been dragged; there are no panes here.
        /// </summary>
        public event EventHandler SplitterDragCompleted;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ActiveContent = SelectedItem;
        }

        /// <summary>
        /// Gives the tab of an item its layout item: a header with the title and a close button.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            var layoutItem = new LayoutItem(item) { Style = LayoutItemContainerStyle };

            var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(LayoutItem.Title)) { Source = layoutItem });

            var close = new Button
            {
                Content = "\u00D7",
                Margin = new Thickness(6, 0, 0, 0),
                Padding = new Thickness(3, 0, 3, 0)
            };
            close.SetBinding(ButtonBase.CommandProperty, new Binding(nameof(LayoutItem.CloseCommand)) { Source = layoutItem });

            var header = new StackPanel { Orientation = Orientation.Horizontal, Tag = layoutItem };
            header.Children.Add(title);
            header.Children.Add(close);
            ((TabItem)element).Header = header;
        }
    }

    /// <summary>
    /// The document of one item; it is its own DataContext, so a style binds e.g. "Model.Title".
    /// </summary>
    public class LayoutItem : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(LayoutItem));

        public static readonly DependencyProperty CloseCommandProperty = DependencyProperty.Register(
            "CloseCommand", typeof(ICommand), typeof(LayoutItem));

        internal LayoutItem(object model)
        {
            Model = model;
            DataContext = this;
        }

        public object Model { get; }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ICommand CloseCommand
        {
            get { return (ICommand)GetValue(CloseCommandProperty); }
            set { SetValue(CloseCommandProperty, value); }
        }
    }
}
