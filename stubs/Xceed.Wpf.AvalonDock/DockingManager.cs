// Stand-in for the docking library Xceed.Wpf.AvalonDock: the documents are shown as the tabs of
// one tab control, each with a close button. Nothing docks or floats, so the layout's floating
// windows stay empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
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
    /// the item of the selected document; <see cref="LayoutItemTemplate"/> shows an item and
    /// <see cref="DocumentHeaderTemplate"/> its tab header (both get the item as DataContext).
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

        public static readonly DependencyProperty DocumentHeaderTemplateProperty = DependencyProperty.Register(
            "DocumentHeaderTemplate", typeof(DataTemplate), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).UpdateHeaderTemplate()));

        /// <summary>
        /// Closes the document whose item is the command parameter.
        /// </summary>
        public static readonly RoutedCommand CloseDocumentCommand = new RoutedCommand("CloseDocument", typeof(DockingManager));

        public DockingManager()
        {
            Layout = new LayoutRoot();
            CommandBindings.Add(new CommandBinding(CloseDocumentCommand, (s, e) => CloseDocument(e.Parameter)));
            UpdateHeaderTemplate();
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

        public DataTemplate DocumentHeaderTemplate
        {
            get { return (DataTemplate)GetValue(DocumentHeaderTemplateProperty); }
            set { SetValue(DocumentHeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Raised when the divider between two panes has been dragged; there are no panes here.
        /// </summary>
        public event EventHandler SplitterDragCompleted;

        /// <summary>
        /// Raised before a document closes; setting Cancel keeps it open.
        /// </summary>
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ActiveContent = SelectedItem;
        }

        /// <summary>
        /// A closed document's item is removed from DocumentsSource when that is a list.
        /// </summary>
        private void CloseDocument(object content)
        {
            var document = new LayoutDocument { Content = content };
            var closing = new DocumentClosingEventArgs(document);
            DocumentClosing?.Invoke(this, closing);
            if (closing.Cancel)
            {
                return;
            }

            var list = DocumentsSource as IList;
            if (list != null && list.Contains(content))
            {
                list.Remove(content);
            }

            DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document));
        }

        /// <summary>
        /// The tab header: the header template (or the item's text), then a close button.
        /// </summary>
        private void UpdateHeaderTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding());
            header.SetValue(ContentPresenter.ContentTemplateProperty, DocumentHeaderTemplate);
            header.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(header);

            var close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(ContentControl.ContentProperty, "\u00D7");
            close.SetValue(MarginProperty, new Thickness(6, 0, 0, 0));
            close.SetValue(PaddingProperty, new Thickness(3, 0, 3, 0));
            close.SetValue(Button.CommandProperty, CloseDocumentCommand);
            close.SetBinding(Button.CommandParameterProperty, new System.Windows.Data.Binding());
            panel.AppendChild(close);

            ItemTemplate = new DataTemplate { VisualTree = panel };
        }
    }

    public class DocumentClosingEventArgs : System.ComponentModel.CancelEventArgs
    {
        public DocumentClosingEventArgs(LayoutDocument document)
        {
            Document = document;
        }

        public LayoutDocument Document { get; }
    }

    public class DocumentClosedEventArgs : EventArgs
    {
        public DocumentClosedEventArgs(LayoutDocument document)
        {
            Document = document;
        }

        public LayoutDocument Document { get; }
    }
}
