// Stand-in for the drag and drop library GongSolutions.Wpf.DragDrop: the handler interfaces and
// the information they are given.
using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Handles drags that start on an element with DragDrop.IsDragSource.
    /// </summary>
    public interface IDragSource
    {
        /// <summary>
        /// Sets the dragged Data and the allowed Effects; no drag starts if either stays empty.
        /// </summary>
        void StartDrag(IDragInfo dragInfo);

        bool CanStartDrag(IDragInfo dragInfo);

        /// <summary>
        /// Called after the drop target has handled the drop.
        /// </summary>
        void Dropped(IDropInfo dropInfo);

        void DragCancelled();
    }

    /// <summary>
    /// Handles drops on an element with DragDrop.IsDropTarget.
    /// </summary>
    public interface IDropTarget
    {
        /// <summary>
        /// Sets the Effects the drop would have (None refuses it) and the adorner to show.
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public interface IDragInfo
    {
        object Data { get; set; }

        DragDropEffects Effects { get; set; }

        /// <summary>
        /// The item the drag started on.
        /// </summary>
        object SourceItem { get; }

        /// <summary>
        /// The collection the source items control shows (its ItemsSource, or else its Items).
        /// </summary>
        IEnumerable SourceCollection { get; }

        int SourceIndex { get; }
    }

    public interface IDropInfo
    {
        object Data { get; }

        DragDropEffects Effects { get; set; }

        /// <summary>
        /// The collection the target items control shows (its ItemsSource, or else its Items).
        /// </summary>
        IEnumerable TargetCollection { get; }

        /// <summary>
        /// The drag, when it started in this application; otherwise null.
        /// </summary>
        IDragInfo DragInfo { get; }

        /// <summary>
        /// Type of the adorner shown over the target, e.g. <see cref="DropTargetAdorners.Insert"/>;
        /// null shows none.
        /// </summary>
        Type DropTargetAdorner { get; set; }

        /// <summary>
        /// Position in TargetCollection the item would be inserted at, 0 to Count.
        /// </summary>
        int InsertIndex { get; }
    }

    public static class DropTargetAdorners
    {
        /// <summary>
        /// A line at the insert position.
        /// </summary>
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    internal sealed class DragInfo : IDragInfo
    {
        public object Data { get; set; }
        public DragDropEffects Effects { get; set; }
        public object SourceItem { get; set; }
        public IEnumerable SourceCollection { get; set; }
        public int SourceIndex { get; set; }
        public IDragSource Handler { get; set; }
    }

    internal sealed class DropInfo : IDropInfo
    {
        public object Data { get; set; }
        public DragDropEffects Effects { get; set; }
        public IEnumerable TargetCollection { get; set; }
        public IDragInfo DragInfo { get; set; }
        public Type DropTargetAdorner { get; set; }
        public int InsertIndex { get; set; }

        /// <summary>
        /// Position of the insert line in the items control, for the adorner.
        /// </summary>
        public double InsertY { get; set; }
    }
}
