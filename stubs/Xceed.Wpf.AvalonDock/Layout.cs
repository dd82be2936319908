// Stand-in for the docking library Xceed.Wpf.AvalonDock: the layout model and the floating window
// controls it names.
using System.Collections.ObjectModel;
using System.Windows;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutRoot
    {
        public ObservableCollection<LayoutFloatingWindow> FloatingWindows { get; } = new ObservableCollection<LayoutFloatingWindow>();
    }

    public abstract class LayoutFloatingWindow
    {
    }

    public class LayoutDocumentFloatingWindow : LayoutFloatingWindow
    {
        public LayoutDocument RootDocument { get; set; }
    }

    public class LayoutDocument
    {
        public object Content { get; set; }
    }
}

namespace Xceed.Wpf.AvalonDock.Controls
{
    using Xceed.Wpf.AvalonDock.Layout;

    /// <summary>
    /// The window of a floating layout element.
    /// </summary>
    public abstract class LayoutFloatingWindowControl : Window
    {
        protected LayoutFloatingWindowControl(LayoutFloatingWindow model)
        {
            Model = model;
        }

        public LayoutFloatingWindow Model { get; }
    }

    public class LayoutDocumentFloatingWindowControl : LayoutFloatingWindowControl
    {
        public LayoutDocumentFloatingWindowControl(LayoutDocumentFloatingWindow model)
            : base(model)
        {
        }
    }
}
