// Stand-in for the chart library Visiblox.Charts: ranges, zoom and the linear axis that maps data
// values to render positions.
using System;
using System.Windows.Controls;

namespace Visiblox.Charts
{
    public class DoubleRange
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public double Minimum { get; set; }

        public double Maximum { get; set; }
    }

    /// <summary>
    /// The visible part of an axis range, as fractions of it: Offset is where it starts and Scale
    /// how much of the range it shows (1 is the whole range, smaller is zoomed in).
    /// </summary>
    public class Zoom
    {
        public Zoom(double offset, double scale)
        {
            Offset = offset;
            Scale = scale;
        }

        public double Offset { get; }

        public double Scale { get; }
    }

    public interface IAxisCommon
    {
        /// <summary>
        /// The data range of the axis; null lets the chart fit it to the data.
        /// </summary>
        DoubleRange Range { get; set; }
    }

    public interface IAxis : IAxisCommon
    {
        Orientation Orientation { get; }

        Zoom Zoom { get; set; }

        /// <summary>
        /// The zoom that shows what now lies between two render positions.
        /// </summary>
        Zoom GetZoom(double start, double end);

        IComparable GetRenderPositionAsDataValueWithZoom(double position);

        double GetDataValueAsRenderPositionWithZoom(IComparable value);

        event EventHandler ZoomChanged;
    }

    public enum AxisEventTypes
    {
        ZoomChanged
    }

    public class AxisEventRelayEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Passes the chosen events of the chart's two axes on as one event whose sender is the axis.
    /// </summary>
    public class ChartAxesEventRelay
    {
        private readonly IAxis[] axes;
        private readonly AxisEventTypes eventTypes;

        public ChartAxesEventRelay(Chart chart, AxisEventTypes eventTypes)
        {
            this.eventTypes = eventTypes;
            axes = new[] { chart.XAxis, chart.YAxis };
            foreach (var axis in axes)
            {
                axis.ZoomChanged += OnZoomChanged;
            }
        }

        public event EventHandler<AxisEventRelayEventArgs> AxisEvent;

        public void UnSubscribe()
        {
            foreach (var axis in axes)
            {
                axis.ZoomChanged -= OnZoomChanged;
            }
        }

        private void OnZoomChanged(object sender, EventArgs e)
        {
            if (eventTypes == AxisEventTypes.ZoomChanged)
            {
                AxisEvent?.Invoke(sender, new AxisEventRelayEventArgs());
            }
        }
    }

    /// <summary>
    /// An axis with a linear scale. Horizontal positions grow to the right, vertical ones
    /// downwards, so the vertical axis' minimum is at the bottom.
    /// </summary>
    public class LinearAxis : IAxis
    {
        private DoubleRange range;
        private DoubleRange fittedRange = new DoubleRange(0, 1);
        private Zoom zoom = new Zoom(0, 1);

        public LinearAxis()
            : this(Orientation.Horizontal)
        {
        }

        internal LinearAxis(Orientation orientation)
        {
            Orientation = orientation;
        }

        public event EventHandler ZoomChanged;

        internal event EventHandler RangeChanged;

        public Orientation Orientation { get; internal set; }

        public string Title { get; set; }

        public DoubleRange Range
        {
            get { return range; }
            set
            {
                range = value;
                RangeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Range, or the range fitted to the data when Range is null.
        /// </summary>
        private DoubleRange ActualRange => range ?? fittedRange;

        /// <summary>
        /// The data range that is visible with the zoom.
        /// </summary>
        public DoubleRange VisibleRange
        {
            get
            {
                var actual = ActualRange;
                var span = actual.Maximum - actual.Minimum;
                var start = actual.Minimum + zoom.Offset * span;
                return new DoubleRange(start, start + zoom.Scale * span);
            }
        }

        public Zoom Zoom
        {
            get { return zoom; }
            set
            {
                var scale = Math.Min(1, Math.Max(1e-12, value.Scale));
                zoom = new Zoom(Math.Min(1 - scale, Math.Max(0, value.Offset)), scale);
                ZoomChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Render length of the axis, set by the chart from its plot area.
        /// </summary>
        internal double Length { get; set; }

        public Zoom GetZoom(double start, double end)
        {
            if (Length <= 0) return zoom;
            var low = Math.Min(start, end) / Length;
            var high = Math.Max(start, end) / Length;
            if (Orientation == Orientation.Vertical)
            {
                var flipped = 1 - high;
                high = 1 - low;
                low = flipped;
            }
            return new Zoom(zoom.Offset + low * zoom.Scale, (high - low) * zoom.Scale);
        }

        public IComparable GetRenderPositionAsDataValueWithZoom(double position)
        {
            var visible = VisibleRange;
            var fraction = Length <= 0 ? 0 : position / Length;
            if (Orientation == Orientation.Vertical) fraction = 1 - fraction;
            return visible.Minimum + fraction * (visible.Maximum - visible.Minimum);
        }

        public double GetDataValueAsRenderPositionWithZoom(IComparable value)
        {
            var visible = VisibleRange;
            var span = visible.Maximum - visible.Minimum;
            var fraction = span == 0 ? 0 : (ToDouble(value) - visible.Minimum) / span;
            if (Orientation == Orientation.Vertical) fraction = 1 - fraction;
            return fraction * Length;
        }

        internal static double ToDouble(IComparable value)
        {
            return value is DateTime ? ((DateTime)value).ToOADate() : Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Fits the range to the data when Range is null; an empty or flat range is widened.
        /// </summary>
        internal void Fit(double minimum, double maximum)
        {
            if (double.IsInfinity(minimum) || double.IsInfinity(maximum) || minimum > maximum)
            {
                minimum = 0;
                maximum = 1;
            }
            else if (minimum == maximum)
            {
                minimum -= 0.5;
                maximum += 0.5;
            }

            fittedRange = new DoubleRange(minimum, maximum);
        }
    }
}
