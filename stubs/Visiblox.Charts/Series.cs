// Stand-in for the chart library Visiblox.Charts: the chart series that draw a data series.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Visiblox.Charts
{
    public interface IChartSeries
    {
        IDataSeries DataSeries { get; set; }
    }

    public class SeriesCollection<T> : ObservableCollection<T> where T : IChartSeries
    {
    }

    /// <summary>
    /// A series drawn over the plot area of the chart it belongs to, through the chart's axes.
    /// </summary>
    public abstract class ChartSeriesBase : FrameworkElement, IChartSeries
    {
        private IDataSeries dataSeries;

        protected ChartSeriesBase()
        {
            IsHitTestVisible = false;
        }

        public IDataSeries DataSeries
        {
            get { return dataSeries; }
            set
            {
                if (dataSeries != null) dataSeries.CollectionChanged -= DataChanged;
                dataSeries = value;
                if (dataSeries != null) dataSeries.CollectionChanged += DataChanged;
                Chart?.InvalidateData();
            }
        }

        internal Chart Chart { get; set; }

        internal IEnumerable<IDataPoint> Points => dataSeries?.Cast<IDataPoint>() ?? Enumerable.Empty<IDataPoint>();

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Chart != null && dataSeries != null)
            {
                Render(drawingContext, Chart.XAxis, Chart.YAxis);
            }
        }

        protected abstract void Render(DrawingContext drawingContext, IAxis xAxis, IAxis yAxis);

        /// <summary>
        /// The line through the points' Y values.
        /// </summary>
        protected StreamGeometry Line(IEnumerable<IDataPoint> points, IAxis xAxis, IAxis yAxis)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                var first = true;
                foreach (var point in points)
                {
                    var position = new Point(xAxis.GetDataValueAsRenderPositionWithZoom(point.X), yAxis.GetDataValueAsRenderPositionWithZoom(point.Y));
                    if (first) context.BeginFigure(position, false, false);
                    else context.LineTo(position, true, false);
                    first = false;
                }
            }
            geometry.Freeze();
            return geometry;
        }

        private void DataChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Chart?.InvalidateData();
        }
    }

    /// <summary>
    /// A line through the points' Y with a band between their <see cref="Upper"/> and
    /// <see cref="Lower"/> values (e.g. the maximum and minimum of each sample).
    /// </summary>
    public class BandSeries : ChartSeriesBase
    {
        public static readonly object Upper = "Upper";
        public static readonly object Lower = "Lower";

        public static readonly DependencyProperty LineStrokeProperty = DependencyProperty.Register(
            "LineStroke", typeof(Brush), typeof(BandSeries), new FrameworkPropertyMetadata(Brushes.SteelBlue, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty AreaFillProperty = DependencyProperty.Register(
            "AreaFill", typeof(Brush), typeof(BandSeries), new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(64, 70, 130, 180)), FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush LineStroke
        {
            get { return (Brush)GetValue(LineStrokeProperty); }
            set { SetValue(LineStrokeProperty, value); }
        }

        public Brush AreaFill
        {
            get { return (Brush)GetValue(AreaFillProperty); }
            set { SetValue(AreaFillProperty, value); }
        }

        protected override void Render(DrawingContext drawingContext, IAxis xAxis, IAxis yAxis)
        {
            var points = Points.ToList();
            if (points.Count > 1)
            {
                var band = new StreamGeometry();
                using (var context = band.Open())
                {
                    var outline = points.Select(p => new Point(xAxis.GetDataValueAsRenderPositionWithZoom(p.X), yAxis.GetDataValueAsRenderPositionWithZoom(p[Upper])))
                        .Concat(Enumerable.Reverse(points).Select(p => new Point(xAxis.GetDataValueAsRenderPositionWithZoom(p.X), yAxis.GetDataValueAsRenderPositionWithZoom(p[Lower]))))
                        .ToList();
                    context.BeginFigure(outline[0], true, true);
                    context.PolyLineTo(outline.Skip(1).ToList(), false, false);
                }
                band.Freeze();
                drawingContext.DrawGeometry(AreaFill, null, band);
            }

            drawingContext.DrawGeometry(null, new Pen(LineStroke, 1), Line(points, xAxis, yAxis));
        }
    }
}
