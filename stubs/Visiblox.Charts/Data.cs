// Stand-in for the chart library Visiblox.Charts: data points and data series.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Visiblox.Charts
{
    public interface IDataPoint
    {
        IComparable X { get; }

        IComparable Y { get; }

        /// <summary>
        /// The largest of the point's Y values; a chart's Y range has to cover it.
        /// </summary>
        IComparable YValueMaximum { get; }

        IComparable YValueMinimum { get; }

        /// <summary>
        /// A further Y value of the point by key, e.g. <see cref="BandSeries.Upper"/>.
        /// </summary>
        IComparable this[object key] { get; }
    }

    public class DataPoint<TX, TY> : IDataPoint where TX : IComparable where TY : IComparable
    {
        public DataPoint()
        {
        }

        protected DataPoint(TX x, TY y)
        {
            X = x;
            Y = y;
        }

        public TX X { get; set; }

        public TY Y { get; set; }

        IComparable IDataPoint.X => X;

        IComparable IDataPoint.Y => Y;

        public virtual IComparable YValueMaximum => Y;

        public virtual IComparable YValueMinimum => Y;

        /// <summary>
        /// A point with one value gives its Y for every key.
        /// </summary>
        public virtual IComparable this[object key] => Y;
    }

    /// <summary>
    /// A point with further Y values by key, e.g. the upper and lower edge of a band.
    /// </summary>
    public class MultiValuedDataPoint<TX, TY> : DataPoint<TX, TY> where TX : IComparable where TY : IComparable
    {
        private readonly Dictionary<object, TY> values;

        public MultiValuedDataPoint(TX x, TY y, Dictionary<object, TY> values)
            : base(x, y)
        {
            this.values = values ?? new Dictionary<object, TY>();
        }

        public override IComparable this[object key] => values.TryGetValue(key, out var value) ? value : Y;

        public override IComparable YValueMaximum => values.Values.Aggregate(Y, (max, value) => value.CompareTo(max) > 0 ? value : max);

        public override IComparable YValueMinimum => values.Values.Aggregate(Y, (min, value) => value.CompareTo(min) < 0 ? value : min);
    }

    /// <summary>
    /// A sequence of points; charts redraw when it raises CollectionChanged.
    /// </summary>
    public interface IDataSeries : IEnumerable, INotifyCollectionChanged
    {
        string Title { get; set; }
    }

    public class DataSeries<TX, TY> : ObservableCollection<DataPoint<TX, TY>>, IDataSeries where TX : IComparable where TY : IComparable
    {
        public string Title { get; set; }
    }

    /// <summary>
    /// A series that shows another one, <see cref="OriginalDataSeries"/>, through <see cref="Filter"/>;
    /// this one passes every point. It follows the changes of the original series.
    /// </summary>
    public class FilteredDataSeries : IDataSeries
    {
        private IDataSeries originalDataSeries;
        private string title;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected FilteredDataSeries()
        {
        }

        public FilteredDataSeries(IDataSeries originalDataSeries)
        {
            OriginalDataSeries = originalDataSeries;
        }

        public IDataSeries OriginalDataSeries
        {
            get { return originalDataSeries; }
            set
            {
                if (originalDataSeries != null) originalDataSeries.CollectionChanged -= OriginalChanged;
                originalDataSeries = value;
                if (originalDataSeries != null) originalDataSeries.CollectionChanged += OriginalChanged;
                Refresh();
            }
        }

        /// <summary>
        /// The original series' title unless one is set here.
        /// </summary>
        public string Title
        {
            get { return title ?? originalDataSeries?.Title; }
            set { title = value; }
        }

        public IEnumerator GetEnumerator()
        {
            var original = originalDataSeries == null ? Enumerable.Empty<IDataPoint>() : originalDataSeries.Cast<IDataPoint>();
            return Filter(original).GetEnumerator();
        }

        /// <summary>
        /// Tells the listeners that the filtered points have changed, e.g. after a filter setting.
        /// </summary>
        protected void Refresh()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected virtual IEnumerable<IDataPoint> Filter(IEnumerable<IDataPoint> points)
        {
            return points;
        }

        private void OriginalChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Reduces the original series by an <see cref="IStatisticalAlgorithm"/>: every
    /// <see cref="SampleSize"/> consecutive points become the algorithm's sampled points.
    /// </summary>
    public class StatisticalFilteredDataSeries : FilteredDataSeries
    {
        private int sampleSize = 1;

        public IStatisticalAlgorithm Algorithm { get; set; }

        public int SampleSize
        {
            get { return sampleSize; }
            set
            {
                var size = Math.Max(1, value);
                if (size == sampleSize) return;
                sampleSize = size;
                Refresh();
            }
        }

        protected override IEnumerable<IDataPoint> Filter(IEnumerable<IDataPoint> points)
        {
            var algorithm = Algorithm;
            if (algorithm == null)
            {
                foreach (var point in points) yield return point;
                yield break;
            }

            algorithm.ClearSample();
            foreach (var point in points)
            {
                algorithm.AddToSample(point);
                if (algorithm.CurrentSampleSize < sampleSize) continue;
                foreach (var sampled in algorithm.SampledPoints) yield return sampled;
                algorithm.ClearSample();
            }

            if (algorithm.IsValid)
            {
                foreach (var sampled in algorithm.SampledPoints) yield return sampled;
                algorithm.ClearSample();
            }
        }
    }

    /// <summary>
    /// Sums up a run of consecutive points (a sample) into its <see cref="SampledPoints"/>.
    /// </summary>
    public interface IStatisticalAlgorithm
    {
        void AddToSample(IDataPoint sample);

        void ClearSample();

        int CurrentSampleSize { get; }

        /// <summary>
        /// False while the sample holds no point.
        /// </summary>
        bool IsValid { get; }

        IEnumerable<IDataPoint> SampledPoints { get; }
    }
}

namespace Visiblox.Charts.Primitives
{
    /// <summary>
    /// The points of a series in a fixed order; the GUI only names the type.
    /// </summary>
    public interface ISearchableSeries
    {
    }
}
