// Stand-in for the chart library Visiblox.Charts: the chart control. It draws its series over a
// plot area with the two axes' labels, fits axes without a range to the data, and passes the
// mouse on to its behaviour.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace Visiblox.Charts
{
    public interface IBehaviourEventSource
    {
        /// <summary>
        /// The canvas over the plot area that gets the mouse and holds what behaviours draw.
        /// </summary>
        Canvas BehaviourCanvas { get; }
    }

    [ContentProperty("Series")]
    public class Chart : Control, IBehaviourEventSource
    {
        private const int tickCount = 5;

        private readonly Grid root = new Grid();
        private readonly Grid plotArea = new Grid { ClipToBounds = true };
        private readonly Canvas seriesCanvas = new Canvas();
        private readonly Canvas xLabels = new Canvas { Height = 34 };
        private readonly Canvas yLabels = new Canvas { Width = 56 };
        private IAxis xAxis;
        private IAxis yAxis;
        private BehaviourBase behaviour;
        private bool redrawPending;

        public Chart()
        {
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            root.ColumnDefinitions.Add(new ColumnDefinition());
            root.RowDefinitions.Add(new RowDefinition());
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            BehaviourCanvas = new Canvas { Background = Brushes.Transparent };
            plotArea.Children.Add(new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) });
            plotArea.Children.Add(seriesCanvas);
            plotArea.Children.Add(BehaviourCanvas);
            Grid.SetColumn(plotArea, 1);
            Grid.SetColumn(xLabels, 1);
            Grid.SetRow(xLabels, 1);
            root.Children.Add(plotArea);
            root.Children.Add(xLabels);
            root.Children.Add(yLabels);
            AddVisualChild(root);

            plotArea.SizeChanged += (sender, e) =>
            {
                PlotAreaSizeChanged(e);
                InvalidateData();
            };
            BehaviourCanvas.MouseDown += OnMouseDown;
            BehaviourCanvas.MouseMove += (sender, e) => behaviour?.PointerMoved(this, Context(e, PointerButton.None));
            BehaviourCanvas.MouseUp += OnMouseUp;
            BehaviourCanvas.MouseWheel += OnMouseWheel;
            BehaviourCanvas.LostMouseCapture += (sender, e) => behaviour?.PointerCaptureLost(this);

            Series = new SeriesCollection<IChartSeries>();
            Series.CollectionChanged += SeriesChanged;
            XAxis = new LinearAxis(Orientation.Horizontal);
            YAxis = new LinearAxis(Orientation.Vertical);
        }

        public SeriesCollection<IChartSeries> Series { get; }

        public Canvas BehaviourCanvas { get; }

        public IAxis XAxis
        {
            get { return xAxis; }
            set { SetAxis(ref xAxis, value, Orientation.Horizontal); }
        }

        public IAxis YAxis
        {
            get { return yAxis; }
            set { SetAxis(ref yAxis, value, Orientation.Vertical); }
        }

        /// <summary>
        /// What the mouse does on the plot area, e.g. a <see cref="BehaviourManager"/> of several.
        /// </summary>
        public BehaviourBase Behaviour
        {
            get { return behaviour; }
            set
            {
                behaviour?.Detach();
                behaviour = value;
                behaviour?.Attach(this, BehaviourCanvas);
            }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => root;

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        /// <summary>
        /// Called when the plot area has changed size.
        /// </summary>
        protected virtual void PlotAreaSizeChanged(SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Refits and redraws once the current work on the UI thread is done.
        /// </summary>
        internal void InvalidateData()
        {
            if (redrawPending) return;
            redrawPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Redraw));
        }

        private void SetAxis(ref IAxis axis, IAxis value, Orientation orientation)
        {
            if (axis != null) axis.ZoomChanged -= AxisChanged;
            if (axis is LinearAxis) ((LinearAxis)axis).RangeChanged -= AxisChanged;
            axis = value;
            var linear = axis as LinearAxis;
            if (linear != null) linear.Orientation = orientation;
            if (axis != null) axis.ZoomChanged += AxisChanged;
            if (linear != null) linear.RangeChanged += AxisChanged;
            InvalidateData();
        }

        private void AxisChanged(object sender, EventArgs e)
        {
            InvalidateData();
        }

        private void SeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            seriesCanvas.Children.Clear();
            foreach (var series in Series.OfType<ChartSeriesBase>())
            {
                series.Chart = this;
                seriesCanvas.Children.Add(series);
            }
            InvalidateData();
        }

        private void Redraw()
        {
            redrawPending = false;
            var points = Series.OfType<ChartSeriesBase>().SelectMany(s => s.Points).ToList();
            Fit(xAxis as LinearAxis, points.Select(p => LinearAxis.ToDouble(p.X)), plotArea.ActualWidth);
            Fit(yAxis as LinearAxis, points.SelectMany(p => new[] { LinearAxis.ToDouble(p.YValueMinimum), LinearAxis.ToDouble(p.YValueMaximum) }), plotArea.ActualHeight);

            foreach (var series in Series.OfType<ChartSeriesBase>())
            {
                series.Width = plotArea.ActualWidth;
                series.Height = plotArea.ActualHeight;
                series.InvalidateVisual();
            }

            DrawLabels(xLabels, xAxis, plotArea.ActualWidth);
            DrawLabels(yLabels, yAxis, plotArea.ActualHeight);
        }

        private static void Fit(LinearAxis axis, System.Collections.Generic.IEnumerable<double> values, double length)
        {
            if (axis == null) return;
            axis.Length = length;
            var list = values.Where(v => !double.IsNaN(v)).ToList();
            axis.Fit(list.Count == 0 ? double.PositiveInfinity : list.Min(), list.Count == 0 ? double.NegativeInfinity : list.Max());
        }

        /// <summary>
        /// Evenly spaced value labels along the axis, and its title.
        /// </summary>
        private void DrawLabels(Canvas canvas, IAxis axis, double length)
        {
            canvas.Children.Clear();
            if (axis == null || length <= 0) return;

            var linear = axis as LinearAxis;
            const string format = "G4";
            var horizontal = axis.Orientation == Orientation.Horizontal;
            for (var i = 0; i <= tickCount; i++)
            {
                var position = length * i / tickCount;
                var value = LinearAxis.ToDouble(axis.GetRenderPositionAsDataValueWithZoom(position));
                var label = new TextBlock { Text = value.ToString(format, CultureInfo.CurrentCulture), FontSize = 10 };
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                if (horizontal)
                {
                    Canvas.SetLeft(label, Math.Min(Math.Max(0, position - label.DesiredSize.Width / 2), length - label.DesiredSize.Width));
                    Canvas.SetTop(label, 2);
                }
                else
                {
                    Canvas.SetLeft(label, canvas.Width - label.DesiredSize.Width - 4);
                    Canvas.SetTop(label, Math.Min(Math.Max(0, position - label.DesiredSize.Height / 2), length - label.DesiredSize.Height));
                }
                canvas.Children.Add(label);
            }

            if (string.IsNullOrEmpty(linear?.Title)) return;
            var title = new TextBlock { Text = linear.Title, FontSize = 11 };
            title.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            if (horizontal)
            {
                Canvas.SetLeft(title, (length - title.DesiredSize.Width) / 2);
                Canvas.SetTop(title, 16);
            }
            else
            {
                title.LayoutTransform = new RotateTransform(-90);
                Canvas.SetLeft(title, 0);
                Canvas.SetTop(title, (length - title.DesiredSize.Width) / 2);
            }
            canvas.Children.Add(title);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            BehaviourCanvas.CaptureMouse();
            behaviour?.PointerPressed(this, Context(e, ButtonOf(e.ChangedButton)));
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            behaviour?.PointerReleased(this, Context(e, ButtonOf(e.ChangedButton)));
            if (Mouse.LeftButton == MouseButtonState.Released && Mouse.RightButton == MouseButtonState.Released)
            {
                BehaviourCanvas.ReleaseMouseCapture();
            }
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var context = Context(e, PointerButton.None);
            context.PointerWheelDelta = e.Delta;
            behaviour?.PointerWheelChanged(this, context);
        }

        private PointerEventContext Context(MouseEventArgs e, PointerButton button)
        {
            return new PointerEventContext(e.GetPosition(BehaviourCanvas), button);
        }

        private static PointerButton ButtonOf(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Left: return PointerButton.Left;
                case MouseButton.Right: return PointerButton.Right;
                default: return PointerButton.None;
            }
        }
    }
}
