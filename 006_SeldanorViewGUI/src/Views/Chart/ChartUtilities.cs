/*
 * Provides chart helpers and mouse behaviours for waveform charts. Waveforms become keyed data
 * series, axis ranges are fitted to the data with margins, and the time label switches from
 * milliseconds to seconds for R1 rates. RestrictingZoomBehaviour wraps the base zoom so that
 * rectangle and wheel zooming are held back once the horizontal zoom scale would not exceed
 * MinimumZoomScale, tracking that state from axis zoom events. SelectionBehaviour lets the user
 * drag a span across the chart, gathers each underlying series' points inside it, and reports
 * per-series average, min, max and area through OnComputationDone.
 */
using System;
using System.Collections.Generic;
using Seldanor.View.Domain.Session;
using Seldanor.View.GUI.Utilities;
using Visiblox.Charts;

namespace Seldanor.View.GUI.Views.Chart
{
    public static class ChartUtilities
    {
        public static IDataSeries CreateDataSeries(Waveform waveform)
        {
            // The key and sample rate are carried on the series so that SelectionBehaviour can
            // later read them back for its time label and half-sample edge correction.
            var series = new DataSeriesWithKey<double,double>
            {
                ParameterKey = waveform.Key,
                SampleRate = waveform.SampleRate
            };

            // The loop is bounded by XSamples alone, so YSamples must be at least as long as
            // XSamples or indexing throws.
            for (var i = 0; i < waveform.XSamples.Length; i++)
            {
                series.Add(new DataPoint<double,double>
                {
                    X = waveform.XSamples[i],
                    Y = waveform.YSamples[i]
                });
            }

            return series;
        }

        /// <summary>
        /// Fits the range to the lowest YValueMinimum and highest YValueMaximum, then forces zero
        /// into the range. Example: Y values 2 to 10 with both margins 0.1 give min 0, max 10,
        /// delta 10 and a range of -1 to 11.
        /// </summary>
        public static void SetMinAndMaxForYAxis(IDataSeries dataSerie, IAxisCommon axis, float maxMargin, float minMargin)
        {
            // The float extremes act as sentinels that the first point replaces; with an empty
            // series both are clamped to zero below, giving the range 0 to 0.
            double min = float.MaxValue;
            double max = float.MinValue;
            foreach (IDataPoint dataPoint in dataSerie)
            {
                var lower = (double)dataPoint.YValueMinimum;
                var upper = (double)dataPoint.YValueMaximum;
                if (min > lower) min = lower;
                if (max < upper) max = upper;
            }

            // Clamping to zero keeps the zero line visible even when all values are positive or
            // all are negative.
            if (min > 0) min = 0;
            if (max < 0) max = 0;

            var delta = max - min;
            axis.Range = new DoubleRange
            {
                Minimum = min - (delta * minMargin),
                Maximum = max + (delta * maxMargin)
            };
        }

        /// <summary>
        /// Only the first three chart series are examined, and each must be wrapped twice in
        /// FilteredDataSeries. X values are read from the innermost series, so the range spans the
        /// data itself and not the filtered view.
        /// </summary>
        public static void SetMinAndMaxForXAxis(SeriesCollection<IChartSeries> dataSeries, IAxisCommon axis, float margin)
        {
            double min = float.MaxValue;
            double max = float.MinValue;
            for (var i = 0; i < 3; i++)
            {
                // Any series missing a level of wrapping is skipped rather than failing. The casts
                // still throw if a DataSeries is not a FilteredDataSeries.
                if (dataSeries[i].DataSeries == null || ((FilteredDataSeries)dataSeries[i].DataSeries).OriginalDataSeries == null ||
                    ((FilteredDataSeries)((FilteredDataSeries)dataSeries[i].DataSeries).OriginalDataSeries).OriginalDataSeries == null)
                {
                    continue;
                }

                foreach (IDataPoint dataPoint in ((FilteredDataSeries)((FilteredDataSeries)dataSeries[i].DataSeries).OriginalDataSeries).OriginalDataSeries)
                {
                    var value = (double)dataPoint.X;
                    if (min > value) min = value;
                    if (max < value) max = value;
                }
            }

            // The same margin fraction is applied on both sides. For X values 0 to 20 with margin
            // 0.05, delta is 20 and the range is -1 to 21.
            var delta = max - min;
            axis.Range = new DoubleRange
            {
                Minimum = min - (delta * margin),
                Maximum = max + (delta * margin)
            };
        }

        /// <summary>
        /// For R1 rates the "[ms]" unit in the localized label is replaced by "[s]".
        /// SelectionBehaviour relies on whether the returned text still contains "[ms]" to choose
        /// its scaling factor.
        /// </summary>
        public static string GetTimeLabel(string parameterKey)
        {
            return R1MeasurementParser.IsR1Rate(parameterKey) ? Language.Strings.ChartSelection_Time_ms.Replace("[ms]", "[s]") : Language.Strings.ChartSelection_Time_ms;
        }
    }

    public sealed class RestrictingZoomBehaviour : ZoomBehaviour
    {
        private ChartAxesEventRelay axisEventRelay;
        /// <summary>
        /// True while the horizontal zoom scale exceeds MinimumZoomScale. It gates both rectangle
        /// zooming and non-negative wheel deltas.
        /// </summary>
        private bool xZoomScaleAboveMinimum;

        public double MinimumZoomScale { get; set; }

        protected override void Init()
        {
            base.Init();
            // The flag is seeded from the current zoom here because ZoomChanged events only arrive
            // after the relay has been subscribed on the next line.
            xZoomScaleAboveMinimum = Chart.XAxis.Zoom.Scale > MinimumZoomScale;
            axisEventRelay = new ChartAxesEventRelay(Chart, AxisEventTypes.ZoomChanged);
            axisEventRelay.AxisEvent += AxisEventRelayAxisEvent;
        }

        public override void DeInit()
        {
            base.DeInit();
            // The null check makes a repeated DeInit, or one without Init, a no-op for the relay.
            if (axisEventRelay == null) return;
            axisEventRelay.UnSubscribe();
            axisEventRelay.AxisEvent -= AxisEventRelayAxisEvent;
            axisEventRelay = null;
        }

        public void DoResetZoom()
        {
            ResetZoom(null);
        }

        private void AxisEventRelayAxisEvent(object sender, AxisEventRelayEventArgs e)
        {
            var axis = sender as IAxis;
            // Only horizontal axes update the flag, so vertical zoom changes never affect the
            // restriction.
            if (axis != null)
                if (axis.Orientation == System.Windows.Controls.Orientation.Horizontal)
                    xZoomScaleAboveMinimum = axis.Zoom.Scale > MinimumZoomScale;
        }

        public override void PointerPressed(IBehaviourEventSource sender, PointerEventContext context)
        {
            // Right-button presses are not passed to the base zoom, so they cannot start a zoom
            // rectangle.
            if (context.PointerButton == PointerButton.Right)
                return;
            base.PointerPressed(sender, context);
        }

        public override void PointerMoved(IBehaviourEventSource sender, PointerEventContext context)
        {
            try
            {
                // An InvalidOperationException from the base move handler is swallowed, and the
                // rectangle colouring below is skipped for that move.
                base.PointerMoved(sender, context);
            }
            catch (System.InvalidOperationException)
            {
                return;
            }
            if (ZoomRectangle.Border != null)
            {
                // The rectangle is recoloured on every move so the user sees, before releasing,
                // whether the current drag would be accepted.
                if (CanZoom())
                {
                    ZoomRectangle.Border.Background = ZoomRectangle.Background;
                    ZoomRectangle.Border.BorderBrush = ZoomRectangle.Foreground;
                }
                else
                {
                    ZoomRectangle.Border.Background = ZoomRectangle.NotZoomableBackground;
                    ZoomRectangle.Border.BorderBrush = ZoomRectangle.NotZoomableForeground;
                }
            }
        }

        public override void PointerReleased(IBehaviourEventSource sender, PointerEventContext context)
        {
            try
            {
                if (context.PointerButton == PointerButton.Right)
                    return;
                // When the zoom is not allowed, the base release is bypassed: mouse capture is
                // released and the rectangle hidden by hand, so no zoom is applied.
                if (CanZoom())
                    base.PointerReleased(sender, context);
                else
                {
                    BehaviourCanvas.ReleaseMouseCapture();
                    ZoomRectangle.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (System.InvalidOperationException)
            {
                //Ignore
            }
        }
    
        public override void PointerWheelChanged(IBehaviourEventSource sender, PointerEventContext context)
        {
            // A negative wheel delta is always passed on; any other delta only while the
            // horizontal scale is above the minimum.
            if (xZoomScaleAboveMinimum || context.PointerWheelDelta < 0)
                base.PointerWheelChanged(sender, context);
        }

        /// <summary>
        /// A zoom is allowed only if the scale is currently above the minimum, the rectangle is
        /// more than 2 pixels wide, and the zoom it would produce still has a scale above
        /// MinimumZoomScale. A NullReferenceException while computing that zoom counts as not
        /// allowed.
        /// </summary>
        private bool CanZoom()
        {
            if (!xZoomScaleAboveMinimum)
                return false;
            var left = (double)ZoomRectangle.GetValue(System.Windows.Controls.Canvas.LeftProperty);
            var right = (double)ZoomRectangle.GetValue(System.Windows.Controls.Canvas.LeftProperty) + ZoomRectangle.ActualWidth;
            try
            {
                return ((right - left) > 2) && (Chart.XAxis.GetZoom(left, right).Scale > MinimumZoomScale);
            }
            catch (System.NullReferenceException)
            {
                return false;
            }
        }
    }

    public sealed class SelectionBehaviour : BehaviourBase
    {
        /// <summary>
        /// Holds the selected points of one series together with what FinishSelection needs to
        /// adjust the selection edges: the sample rate, the total sample count and the indices of
        /// the first and last selected samples.
        /// </summary>
        private struct DataPointsWithKey
        {
            public string ParameterKey;
            public IEnumerable<IDataPoint> DataPoints;
            public float SampleRate;
            public long NumberOfSamplesInTotalSeries;
            public long FirstSampleIxSelected;
            public long LastSampleIxSelected;
        }
        
        public event System.Action<SelectionResults> OnComputationDone;
        public event System.Action AnnotationDrawingStarted;

        private bool mouseDown;
        /// <summary>
        /// Render-space X positions: element 0 is where the press happened, element 1 the current
        /// or release position. They may be in either order.
        /// </summary>
        private readonly float[] interval;

        private System.Windows.Shapes.Rectangle selectionRectangle;
        private readonly ChartControl chartControl;

    
        public SelectionBehaviour(string name, ChartControl chartControl) 
            : base(name)
        {
            interval = new float[2];
            
            this.chartControl = chartControl;
            // These chart events keep the rectangle height in step with resizes and hide the
            // rectangle on reset.
            chartControl.ResetOccurred += ChartControlOnResetOccurred;
            chartControl.ResizeOccurred += ChartControlOnResizeOccurred;
        }

        public override void PointerPressed(IBehaviourEventSource sender, PointerEventContext context)
        {
            base.PointerPressed(sender, context);
            if (context.PointerButton == PointerButton.Right)
                return;
            interval[0] = (float)context.Point.X;
            interval[1] = (float)context.Point.X;
            AnnotationDrawingStarted?.Invoke();
            mouseDown = true;
            // selectionRectangle is created in Init, so the behaviour must be initialised before
            // the first press.
            selectionRectangle.Visibility = System.Windows.Visibility.Visible;
            System.Windows.Controls.Canvas.SetLeft(selectionRectangle, context.Point.X);
            System.Windows.Controls.Canvas.SetTop(selectionRectangle, 0);
            selectionRectangle.Height = BehaviourCanvas.ActualHeight;
        }

        public override void PointerReleased(IBehaviourEventSource sender, PointerEventContext context)
        {
            base.PointerReleased(sender, context);
            // The mouseDown check ignores releases whose press was not accepted, such as
            // right-button presses or releases after the behaviour was disabled mid-drag.
            if(!mouseDown || context.PointerButton == PointerButton.Right)
                return;

            interval[1] = (float)context.Point.X;
            mouseDown = false;
            FinishSelection();
        }

        public override void PointerMoved(IBehaviourEventSource sender, PointerEventContext context)
        {
            base.PointerMoved(sender, context);
            if (!mouseDown)
                return;
            interval[1] = (float) context.Point.X;
            // When dragging left of the start point the rectangle's left edge follows the pointer
            // while its width is the distance to the start, so it always spans both positions.
            if (context.Point.X < interval[0])
                System.Windows.Controls.Canvas.SetLeft(selectionRectangle, context.Point.X);
            selectionRectangle.Width = System.Math.Abs(context.Point.X - interval[0]);
        }


        public override void DeInit()
        {
            BehaviourCanvas.Children.Remove(selectionRectangle);
        }

        protected override void OnIsEnabledPropertyChanged()
        {
            // ReSharper disable once RedundantCheckBeforeAssignment
            if (mouseDown)
            {
                mouseDown = false;
                FinishSelection();
            }
            base.OnIsEnabledPropertyChanged();
        }

        protected override void Init()
        {
            selectionRectangle = new System.Windows.Shapes.Rectangle
            {
                Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 78, 200, 157)),
                Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(200, 85, 107, 47)),
                StrokeThickness = 1
            };

            BehaviourCanvas.Children.Add(selectionRectangle);
        }

        private void FinishSelection()
        {
            // Without data on the first chart series there is nothing to measure, and no result is
            // raised.
            if (chartControl.mainChart.Series[0].DataSeries == null)
                return;
            var dataSeriesWithKeys = FindPointsInRegion();
            try
            {
                // The pixel positions are turned into data values with the current zoom applied;
                // the metadata reports them ordered, whatever the drag direction.
                double x1 = (double)Chart.XAxis.GetRenderPositionAsDataValueWithZoom(interval[0]);
                double x2 = (double)Chart.XAxis.GetRenderPositionAsDataValueWithZoom(interval[1]);
                var result = new SelectionResults
                {
                    MetaData = new SelectionMetadata
                    {
                        Duration = (decimal)System.Math.Abs(x1 - x2),
                        StartTime = (decimal)System.Math.Min(x1, x2),
                        StopTime = (decimal)System.Math.Max(x1, x2),
                    },
                    Results = new List<SelectionResult>()
                };

                foreach (var kvp in dataSeriesWithKeys)
                {
                    var timeLabel = ChartUtilities.GetTimeLabel(kvp.Value.ParameterKey);
                    // Non-R1 series use milliseconds on the time axis, so half a sample period is
                    // 1000 / SampleRate / 2 in axis units, and the area is divided by 1000 to
                    // express it per second.
                    var scalingFactor = timeLabel.Contains("[ms]") ? 1e3 : 1;

                    double sum = 0;
                    double min = float.MaxValue;
                    double max = float.MinValue;
                    double minX = float.MaxValue;
                    double maxX = float.MinValue;
                    // count is never zero here, because FindPointsInRegion drops series with no
                    // points in the selection.
                    float count = 0;
                    foreach (var point in kvp.Value.DataPoints)
                    {
                        sum += (double)point.Y;
                        min = System.Math.Min(min, (double)point.Y);
                        max = System.Math.Max(max, (double)point.Y);
                        minX = System.Math.Min(minX, (double)point.X);
                        maxX = System.Math.Max(maxX, (double)point.X);
                        count++;
                    }

                    // If the selection includes the very first sample, the left edge extends half
                    // a sample period before it. Example: at 1000 Hz in milliseconds that is 0.5
                    // ms. Otherwise the left edge is the selection start.
                    if (kvp.Value.FirstSampleIxSelected == 0)
                    {
                        minX -= (kvp.Value.SampleRate == 0) ? 0 : scalingFactor / kvp.Value.SampleRate / 2f;
                    }
                    else minX = (double)result.MetaData.StartTime;

                    // Likewise the right edge extends half a sample past the last sample when that
                    // sample is selected, and otherwise is the selection stop.
                    if (kvp.Value.LastSampleIxSelected == kvp.Value.NumberOfSamplesInTotalSeries - 1)
                    {
                        maxX += (kvp.Value.SampleRate == 0) ? 0 : scalingFactor / kvp.Value.SampleRate / 2f;
                    }
                    else maxX = (double)result.MetaData.StopTime;
                    
                    var average = sum / count;
                    var duration = maxX - minX;
                    result.Results.Add(new SelectionResult
                    {
                        Average = average,
                        Min = min,
                        Max = max,
                        Area = average * duration/scalingFactor,
                        Name = kvp.Key,
                        ParameterKey = kvp.Value.ParameterKey
                    });
                }
                
                // A NullReferenceException raised anywhere in the computation means no event is
                // raised for this selection.
                OnComputationDone?.Invoke(result);
            }
            catch (System.NullReferenceException)
            {
                //Ignore
            }
        }

        private void ChartControlOnResizeOccurred(System.Windows.SizeChangedInfo sizeChangedInfo)
        {
            if (selectionRectangle != null)
                selectionRectangle.Height = sizeChangedInfo.NewSize.Height;
        }

        private void ChartControlOnResetOccurred()
        {
            if (selectionRectangle != null)
                selectionRectangle.Visibility = System.Windows.Visibility.Collapsed;
        }

        private bool IsInRegion(IDataPoint point)
        {
            var min = System.Math.Min(interval[0], interval[1]);
            var max = System.Math.Max(interval[0], interval[1]);
            // Points are compared in render space with inclusive bounds, so a point exactly under
            // either edge of the drag counts as selected.
            return Chart.XAxis.GetDataValueAsRenderPositionWithZoom(point.X) >= min && Chart.XAxis.GetDataValueAsRenderPositionWithZoom(point.X) <= max;
        }

        private Dictionary<string, DataPointsWithKey> FindPointsInRegion()
        {
            var result = new Dictionary<string, DataPointsWithKey>();
            IList<IDataSeries> allSeries = new List<IDataSeries>();
            foreach (var series in chartControl.mainChart.Series)
            {
                // Only the one-level unwrapped OriginalDataSeries of each chart series is
                // searched. Series whose DataSeries or original is null are skipped.
                if (series.DataSeries == null || ((FilteredDataSeries) series.DataSeries).OriginalDataSeries == null)
                    continue;
                allSeries.Add(((FilteredDataSeries)series.DataSeries).OriginalDataSeries);
            }

            foreach (var series in allSeries)
            {
                IList<IDataPoint> dataPoints = new List<IDataPoint>();

                long firstIxSeen = -1;
                long lastIxSeen = -1;

                long i = 0;
                // i is the point's position in the series. The first and last matching indices let
                // FinishSelection tell whether the selection reaches either end of the series.
                foreach (IDataPoint point in series)
                {
                    
                    if (IsInRegion(point))
                    {
                        if (firstIxSeen < 0) firstIxSeen = i;

                        dataPoints.Add(point);
                        lastIxSeen = i;
                    }

                    i++;
                }

                // Series with no selected points are left out. When two series share a title, only
                // the first one found is kept.
                if (dataPoints.Count == 0 || result.ContainsKey(series.Title))
                    continue;

                // Key and sample rate are read only when the searched series is itself a
                // FilteredDataSeries over a DataSeriesWithKey. Otherwise they default to an empty
                // key and a rate of 0, and a rate of 0 disables the half-sample edge extension.
                var originalSeries = (series as FilteredDataSeries)?.OriginalDataSeries as DataSeriesWithKey<double,double>;
                var pointResult = new DataPointsWithKey
                {
                    DataPoints = dataPoints,
                    ParameterKey = originalSeries?.ParameterKey ?? string.Empty,
                    SampleRate = originalSeries?.SampleRate ?? 0,
                    NumberOfSamplesInTotalSeries = EnumerableExtensions.Count(series),
                    FirstSampleIxSelected = firstIxSeen,
                    LastSampleIxSelected = lastIxSeen
                };
                result.Add(series.Title, pointResult);
            }
            return result;
        }
    }

    public sealed class SelectionMetadata
    {
        public decimal Duration { get; set; }
        public decimal StartTime { get; set; }
        public decimal StopTime { get; set; }
    }

    public sealed class SelectionResult
    {
        public string Name { get; set; }
        public double Average { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double Area { get; set; }
        public string ParameterKey { get; set; }
    };

    public sealed class SelectionResults
    {
        public IList<SelectionResult> Results { get; set; }
        public SelectionMetadata MetaData { get; set; }
    }

    public sealed class SimpleDataPoint : IDataPoint
    {
        private double x;
        private double y;
        public IComparable this[object indexer] => throw new System.NotImplementedException();

        /// <summary>
        /// Assigned values pass through Convert.ToSingle, so they are stored with float precision
        /// even though the fields are double.
        /// </summary>
        public IComparable X { get { return x; } set { x = Convert.ToSingle(value); } }

        public IComparable Y { get { return y; } set { y = Convert.ToSingle(value); } }

        /// <summary>
        /// A point holds a single Y value, so its minimum and maximum are that same value.
        /// </summary>
        public IComparable YValueMaximum => Y;

        public IComparable YValueMinimum => Y;

        public object Model => this;
    }

    public sealed class SimpleDataSeries : System.Collections.ObjectModel.ObservableCollection<SimpleDataPoint>, IDataSeries
    {
        public string Title { get; set; }
        
        public Visiblox.Charts.Primitives.ISearchableSeries GetSearchableSeries()
        {
            return null;
        }
       
        public Visiblox.Charts.Primitives.ISearchableSeries GetSearchableSeries(System.Comparison<IDataPoint> comparisonMethod)
        {
            throw new System.NotImplementedException();   
        }
    }
}
