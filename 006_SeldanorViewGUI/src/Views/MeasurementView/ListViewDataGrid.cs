using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Seldanor.View.GUI.Views.MeasurementView
{
    /// <summary>
    /// The measurement list: a DataGrid that remembers the cell and row last right-clicked, which
    /// the context menu's copy acts on.
    /// </summary>
    public sealed class ListViewDataGrid : DataGrid
    {
        /// <summary>
        /// Null when the last right click was not on a cell.
        /// </summary>
        public DataGridCell LastRightClickedCell { get; private set; }

        public DataGridRow LastRightClickedRow { get; private set; }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            LastRightClickedCell = FindAncestor<DataGridCell>(e.OriginalSource as DependencyObject);
            LastRightClickedRow = LastRightClickedCell == null
                ? null
                : FindAncestor<DataGridRow>(LastRightClickedCell);

            base.OnPreviewMouseRightButtonDown(e);
        }

        private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                // Text runs are content elements, outside the visual tree.
                element = element is Visual
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }

            return element as T;
        }
    }
}
