// Stand-in for the drag and drop library GongSolutions.Wpf.DragDrop: attached properties that
// let the items of an ItemsControl be dragged and dropped through a handler.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// On an ItemsControl: IsDragSource lets its items be dragged through DragHandler; IsDropTarget
    /// takes drops through DropHandler. Without a handler nothing is dragged or dropped.
    /// </summary>
    public static class DragDrop
    {
        private const string dataFormat = "GongSolutions.Wpf.DragDrop";

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        private static Point dragStartPoint;
        private static DragInfo pendingDrag;
        private static DragInfo currentDrag;
        private static Adorner currentAdorner;

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);
        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);
        public static IDragSource GetDragHandler(UIElement target) => (IDragSource)target.GetValue(DragHandlerProperty);
        public static void SetDragHandler(UIElement target, IDragSource value) => target.SetValue(DragHandlerProperty, value);
        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= SourceMouseLeftButtonDown;
            element.PreviewMouseMove -= SourceMouseMove;
            element.PreviewMouseLeftButtonUp -= SourceMouseLeftButtonUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += SourceMouseLeftButtonDown;
                element.PreviewMouseMove += SourceMouseMove;
                element.PreviewMouseLeftButtonUp += SourceMouseLeftButtonUp;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewDragEnter -= TargetDragOver;
            element.PreviewDragOver -= TargetDragOver;
            element.PreviewDragLeave -= TargetDragLeave;
            element.PreviewDrop -= TargetDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += TargetDragOver;
                element.PreviewDragOver += TargetDragOver;
                element.PreviewDragLeave += TargetDragLeave;
                element.PreviewDrop += TargetDrop;
            }
        }

        /// <summary>
        /// Remembers the item pressed; the drag starts once the mouse has moved far enough.
        /// </summary>
        private static void SourceMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pendingDrag = null;
            var itemsControl = sender as ItemsControl;
            var container = itemsControl == null ? null : ItemsControl.ContainerFromElement(itemsControl, e.OriginalSource as DependencyObject);
            if (container == null)
            {
                return;
            }

            dragStartPoint = e.GetPosition(itemsControl);
            pendingDrag = new DragInfo
            {
                SourceItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container),
                SourceCollection = CollectionOf(itemsControl),
                SourceIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container),
                Handler = GetDragHandler(itemsControl)
            };
        }

        private static void SourceMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            pendingDrag = null;
        }

        private static void SourceMouseMove(object sender, MouseEventArgs e)
        {
            var dragInfo = pendingDrag;
            // In this stub a drag source without a DragHandler never starts a drag. The library
            // instead falls back to its default drag handler when none is set.
            if (dragInfo == null || e.LeftButton != MouseButtonState.Pressed || dragInfo.Handler == null)
            {
                return;
            }

            var moved = e.GetPosition((IInputElement)sender) - dragStartPoint;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            pendingDrag = null;
            if (!dragInfo.Handler.CanStartDrag(dragInfo))
            {
                return;
            }

            dragInfo.Handler.StartDrag(dragInfo);
            if (dragInfo.Data == null || dragInfo.Effects == DragDropEffects.None)
            {
                return;
            }

            currentDrag = dragInfo;
            try
            {
                // The drop target picks the effect (e.g. copy where the source offered move), so
                // every effect is allowed once the source has offered one.
                var result = System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(dataFormat, dragInfo.Data),
                    dragInfo.Effects | DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link);
                if (result == DragDropEffects.None)
                {
                    dragInfo.Handler.DragCancelled();
                }
            }
            finally
            {
                currentDrag = null;
                RemoveAdorner();
            }
        }

        private static void TargetDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = AskDropHandler(sender, e);
            e.Effects = dropInfo == null ? DragDropEffects.None : dropInfo.Effects;
            ShowAdorner((UIElement)sender, dropInfo);
            e.Handled = true;
        }

        private static void TargetDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            e.Handled = true;
        }

        private static void TargetDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var dropInfo = AskDropHandler(sender, e);
            e.Handled = true;
            if (dropInfo == null || dropInfo.Effects == DragDropEffects.None)
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            GetDropHandler((UIElement)sender).Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            (dropInfo.DragInfo as DragInfo)?.Handler.Dropped(dropInfo);
        }

        /// <summary>
        /// Builds the drop information for the mouse position and lets the handler decide on it;
        /// null when the target has no handler or the data is not a drag of this library.
        /// </summary>
        private static DropInfo AskDropHandler(object sender, DragEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            var handler = itemsControl == null ? null : GetDropHandler(itemsControl);
            // In this stub a target without a DropHandler refuses every drop. The library instead
            // uses its default drop handler when none is attached.
            if (handler == null || !e.Data.GetDataPresent(dataFormat))
            {
                return null;
            }

            var dropInfo = new DropInfo
            {
                Data = e.Data.GetData(dataFormat),
                DragInfo = currentDrag,
                TargetCollection = CollectionOf(itemsControl),
                InsertIndex = itemsControl.Items.Count,
                Effects = DragDropEffects.None
            };

            var container = ItemsControl.ContainerFromElement(itemsControl, e.OriginalSource as DependencyObject) as FrameworkElement;
            if (container != null)
            {
                var index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                var top = container.TranslatePoint(new Point(), itemsControl).Y;
                // The lower half of an item inserts after it.
                var after = e.GetPosition(container).Y > container.ActualHeight / 2;
                dropInfo.InsertIndex = after ? index + 1 : index;
                dropInfo.InsertY = after ? top + container.ActualHeight : top;
            }
            else if (itemsControl.Items.Count > 0)
            {
                var last = itemsControl.ItemContainerGenerator.ContainerFromIndex(itemsControl.Items.Count - 1) as FrameworkElement;
                dropInfo.InsertY = last == null ? 0 : last.TranslatePoint(new Point(0, last.ActualHeight), itemsControl).Y;
            }

            handler.DragOver(dropInfo);
            return dropInfo;
        }

        private static IEnumerable CollectionOf(ItemsControl itemsControl)
        {
            return itemsControl.ItemsSource ?? itemsControl.Items;
        }

        private static void ShowAdorner(UIElement target, DropInfo dropInfo)
        {
            RemoveAdorner();
            // This stub draws only the insertion line. The library also draws a highlight adorner
            // when the handler picks DropTargetAdorners.Highlight.
            if (dropInfo == null || dropInfo.Effects == DragDropEffects.None || dropInfo.DropTargetAdorner != DropTargetAdorners.Insert)
            {
                return;
            }

            var layer = AdornerLayer.GetAdornerLayer(target);
            if (layer == null)
            {
                return;
            }

            currentAdorner = new DropTargetInsertionAdorner(target, dropInfo.InsertY);
            layer.Add(currentAdorner);
        }

        private static void RemoveAdorner()
        {
            if (currentAdorner == null)
            {
                return;
            }

            AdornerLayer.GetAdornerLayer(currentAdorner.AdornedElement)?.Remove(currentAdorner);
            currentAdorner = null;
        }
    }

    /// <summary>
    /// A horizontal line across the drop target where the item would be inserted.
    /// </summary>
    public sealed class DropTargetInsertionAdorner : Adorner
    {
        private static readonly Pen pen = CreatePen();
        private readonly double y;

        public DropTargetInsertionAdorner(UIElement adornedElement, double y)
            : base(adornedElement)
        {
            this.y = y;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawLine(pen, new Point(0, y), new Point(AdornedElement.RenderSize.Width, y));
        }

        private static Pen CreatePen()
        {
            var line = new Pen(Brushes.Gray, 2);
            line.Freeze();
            return line;
        }
    }
}
