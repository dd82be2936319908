// Stand-in for the chart library Visiblox.Charts: behaviours, which turn the mouse on a chart's
// plot area into zooming, panning and the like.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Visiblox.Charts
{
    public enum PointerButton
    {
        None,
        Left,
        Right
    }

    public class PointerEventContext
    {
        public PointerEventContext(Point point, PointerButton pointerButton)
        {
            Point = point;
            PointerButton = pointerButton;
        }

        /// <summary>
        /// Position on the behaviour canvas.
        /// </summary>
        public Point Point { get; }

        /// <summary>
        /// The button pressed or released; None for moves and the wheel.
        /// </summary>
        public PointerButton PointerButton { get; }

        /// <summary>
        /// Wheel turn: positive away from the user.
        /// </summary>
        public int PointerWheelDelta { get; internal set; }
    }

    /// <summary>
    /// The base of behaviours. The chart sets Chart and BehaviourCanvas, then calls Init; DeInit
    /// when the behaviour is taken off. Pointer events reach it only while it is enabled.
    /// </summary>
    public abstract class BehaviourBase : DependencyObject
    {
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            "IsEnabled", typeof(bool), typeof(BehaviourBase),
            new PropertyMetadata(true, (d, e) => ((BehaviourBase)d).OnIsEnabledPropertyChanged()));

        /// <param name="name">The behaviour's name; the chart does not use it.</param>
        protected BehaviourBase(string name)
        {
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public Chart Chart { get; private set; }

        public Canvas BehaviourCanvas { get; private set; }

        public virtual void PointerPressed(IBehaviourEventSource sender, PointerEventContext context)
        {
        }

        public virtual void PointerMoved(IBehaviourEventSource sender, PointerEventContext context)
        {
        }

        public virtual void PointerReleased(IBehaviourEventSource sender, PointerEventContext context)
        {
        }

        public virtual void PointerWheelChanged(IBehaviourEventSource sender, PointerEventContext context)
        {
        }

        public virtual void PointerCaptureLost(IBehaviourEventSource sender)
        {
        }

        /// <summary>
        /// Ends an operation in progress, e.g. a drag.
        /// </summary>
        public virtual void CancelOperation()
        {
        }

        public virtual void DeInit()
        {
        }

        internal void Attach(Chart chart, Canvas canvas)
        {
            Chart = chart;
            BehaviourCanvas = canvas;
            Init();
        }

        internal void Detach()
        {
            DeInit();
            Chart = null;
            BehaviourCanvas = null;
        }

        protected virtual void Init()
        {
        }

        protected virtual void OnIsEnabledPropertyChanged()
        {
        }
    }

    /// <summary>
    /// Several behaviours on one chart: each enabled one gets every pointer event, in order.
    /// </summary>
    public class BehaviourManager : BehaviourBase
    {
        public BehaviourManager()
            : base("BehaviourManager")
        {
            Behaviours.CollectionChanged += BehavioursChanged;
        }

        public ObservableCollection<BehaviourBase> Behaviours { get; } = new ObservableCollection<BehaviourBase>();

        public override void PointerPressed(IBehaviourEventSource sender, PointerEventContext context) => ForEnabled(b => b.PointerPressed(sender, context));

        public override void PointerMoved(IBehaviourEventSource sender, PointerEventContext context) => ForEnabled(b => b.PointerMoved(sender, context));

        public override void PointerReleased(IBehaviourEventSource sender, PointerEventContext context) => ForEnabled(b => b.PointerReleased(sender, context));

        public override void PointerWheelChanged(IBehaviourEventSource sender, PointerEventContext context) => ForEnabled(b => b.PointerWheelChanged(sender, context));

        public override void PointerCaptureLost(IBehaviourEventSource sender) => ForEnabled(b => b.PointerCaptureLost(sender));

        public override void CancelOperation() => ForEnabled(b => b.CancelOperation());

        public override void DeInit()
        {
            foreach (var behaviour in Behaviours) behaviour.Detach();
        }

        protected override void Init()
        {
            foreach (var behaviour in Behaviours) behaviour.Attach(Chart, BehaviourCanvas);
        }

        private void ForEnabled(Action<BehaviourBase> action)
        {
            foreach (var behaviour in Behaviours.ToArray())
            {
                if (behaviour.IsEnabled && IsEnabled) action(behaviour);
            }
        }

        private void BehavioursChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Chart == null) return;
            if (e.OldItems != null) foreach (BehaviourBase behaviour in e.OldItems) behaviour.Detach();
            if (e.NewItems != null) foreach (BehaviourBase behaviour in e.NewItems) behaviour.Attach(Chart, BehaviourCanvas);
        }
    }

    /// <summary>
    /// The rectangle drawn while dragging a zoom; Background and Foreground are its fill and
    /// outline where the zoom is possible, the NotZoomable ones where not.
    /// </summary>
    public class ZoomRectangle : ContentControl
    {
        public ZoomRectangle()
        {
            Background = new SolidColorBrush(Color.FromArgb(64, 70, 130, 180));
            Foreground = Brushes.SteelBlue;
            NotZoomableBackground = new SolidColorBrush(Color.FromArgb(64, 178, 34, 34));
            NotZoomableForeground = Brushes.Firebrick;
            Border = new Border { BorderThickness = new Thickness(1) };
            Content = Border;
            IsHitTestVisible = false;
            Visibility = Visibility.Collapsed;
        }

        public Border Border { get; }

        public Brush NotZoomableBackground { get; set; }

        public Brush NotZoomableForeground { get; set; }
    }

    /// <summary>
    /// Dragging with the left button zooms the X axis to the dragged span; the wheel zooms in
    /// (away from the user) and out around the pointer.
    /// </summary>
    public class ZoomBehaviour : BehaviourBase
    {
        private const double wheelZoomFactor = 0.8;
        private double startX;
        private bool dragging;

        public ZoomBehaviour()
            : base("Zoom")
        {
        }

        public ZoomRectangle ZoomRectangle { get; private set; }

        public override void PointerPressed(IBehaviourEventSource sender, PointerEventContext context)
        {
            if (context.PointerButton != PointerButton.Left) return;
            dragging = true;
            startX = context.Point.X;
            Canvas.SetLeft(ZoomRectangle, startX);
            Canvas.SetTop(ZoomRectangle, 0);
            ZoomRectangle.Width = 0;
            ZoomRectangle.Height = BehaviourCanvas.ActualHeight;
            ZoomRectangle.Border.Background = ZoomRectangle.Background;
            ZoomRectangle.Border.BorderBrush = ZoomRectangle.Foreground;
            ZoomRectangle.Visibility = Visibility.Visible;
        }

        public override void PointerMoved(IBehaviourEventSource sender, PointerEventContext context)
        {
            if (!dragging) return;
            Canvas.SetLeft(ZoomRectangle, Math.Min(startX, context.Point.X));
            ZoomRectangle.Width = Math.Abs(context.Point.X - startX);
            ZoomRectangle.Border.Background = ZoomRectangle.Background;
            ZoomRectangle.Border.BorderBrush = ZoomRectangle.Foreground;
        }

        public override void PointerReleased(IBehaviourEventSource sender, PointerEventContext context)
        {
            if (!dragging || context.PointerButton != PointerButton.Left) return;
            dragging = false;
            ZoomRectangle.Visibility = Visibility.Collapsed;
            if (Math.Abs(context.Point.X - startX) > 0)
            {
                Chart.XAxis.Zoom = Chart.XAxis.GetZoom(startX, context.Point.X);
            }
        }

        public override void PointerWheelChanged(IBehaviourEventSource sender, PointerEventContext context)
        {
            var axis = Chart.XAxis;
            var length = BehaviourCanvas.ActualWidth;
            if (context.PointerWheelDelta == 0 || length <= 0) return;

            var zoom = axis.Zoom;
            var scale = Math.Min(1, zoom.Scale * (context.PointerWheelDelta > 0 ? wheelZoomFactor : 1 / wheelZoomFactor));
            // The data under the pointer stays under it.
            var pointer = context.Point.X / length;
            axis.Zoom = new Zoom(zoom.Offset + pointer * (zoom.Scale - scale), scale);
        }

        public override void PointerCaptureLost(IBehaviourEventSource sender)
        {
            CancelOperation();
        }

        public override void CancelOperation()
        {
            dragging = false;
            if (ZoomRectangle != null) ZoomRectangle.Visibility = Visibility.Collapsed;
        }

        public override void DeInit()
        {
            BehaviourCanvas?.Children.Remove(ZoomRectangle);
        }

        protected override void Init()
        {
            ZoomRectangle = ZoomRectangle ?? new ZoomRectangle();
            BehaviourCanvas.Children.Add(ZoomRectangle);
        }

        /// <summary>
        /// Shows the whole range of the axis, or of both axes for null.
        /// </summary>
        protected void ResetZoom(IAxis axis)
        {
            foreach (var each in axis == null ? new[] { Chart.XAxis, Chart.YAxis } : new[] { axis })
            {
                each.Zoom = new Zoom(0, 1);
            }
        }
    }

    /// <summary>
    /// Dragging with the left button moves the visible part of the X axis.
    /// </summary>
    public class PanBehaviour : BehaviourBase
    {
        private Point lastPoint;
        private bool dragging;

        public PanBehaviour()
            : base("Pan")
        {
        }

        public override void PointerPressed(IBehaviourEventSource sender, PointerEventContext context)
        {
            if (context.PointerButton != PointerButton.Left) return;
            dragging = true;
            lastPoint = context.Point;
        }

        public override void PointerMoved(IBehaviourEventSource sender, PointerEventContext context)
        {
            var length = BehaviourCanvas.ActualWidth;
            if (!dragging || length <= 0) return;
            var zoom = Chart.XAxis.Zoom;
            Chart.XAxis.Zoom = new Zoom(zoom.Offset - (context.Point.X - lastPoint.X) / length * zoom.Scale, zoom.Scale);
            lastPoint = context.Point;
        }

        public override void PointerReleased(IBehaviourEventSource sender, PointerEventContext context)
        {
            dragging = false;
        }

        public override void PointerCaptureLost(IBehaviourEventSource sender)
        {
            dragging = false;
        }

        public override void CancelOperation()
        {
            dragging = false;
        }
    }
}
