using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Seldanor.View.Domain.Session;
using Seldanor.View.GUI.ViewModels;
using Seldanor.View.GUI.Views.MeasurementView;
using Visiblox.Charts;

namespace Seldanor.View.GUI.Views.Chart
{
    /// <summary>
    /// Interaction logic for ChartControl.xaml: the waveforms of the selected measurements. The
    /// mouse zooms (the default), pans or selects a span, as chosen in the context menu; Ctrl held
    /// down pans. A selected span gets an annotation with its statistics, and the range control
    /// below the chart shows and moves the visible part.
    /// </summary>
    public partial class ChartControl
    {
        private enum Mode
        {
            Zoom,
            Pan,
            Selection
        }

        public static readonly DependencyProperty SessionControllerProperty = DependencyProperty.Register(
            "SessionController", typeof(ISessionController), typeof(ChartControl),
            new PropertyMetadata(null, (d, e) => ((ChartControl)d).viewModel.SessionController = (ISessionController)e.NewValue));

        private const float yAxisMargin = 0.1f;
        /// <summary>
        /// Zooming in stops when fewer samples than this would be visible.
        /// </summary>
        private const double minimumVisibleSamples = 10;

        private readonly ChartViewModel viewModel = new ChartViewModel();
        private readonly RestrictingZoomBehaviour zoomBehaviour = new RestrictingZoomBehaviour();
        private readonly FixedPanBehaviour panBehaviour = new FixedPanBehaviour { IsEnabled = false };
        private readonly SelectionBehaviour selectionBehaviour;
        private readonly SelectionDataPresenter selectionDataPresenter;
        private readonly MenuItem zoomMenuItem = new MenuItem { Header = "Zoom", IsCheckable = true };
        private readonly MenuItem panMenuItem = new MenuItem { Header = "Pan", IsCheckable = true };
        private readonly MenuItem selectionMenuItem = new MenuItem { Header = "Select", IsCheckable = true };
        private Mode mode = Mode.Zoom;
        private Mode? modeBeforeCtrl;
        private bool updatingRange;
        private int[] sampleCounts = new int[0];

        public event Action ResetOccurred;
        public event Action<SizeChangedInfo> ResizeOccurred;

        public ChartControl()
        {
            InitializeComponent();
            DataContext = viewModel;

            // The session is the one of the session view this chart stands in.
            SetBinding(SessionControllerProperty, new Binding("DataContext.SessionController")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(SessionView), 1)
            });

            // Every series has its filtered data series from the start; a slot without a waveform
            // has no original series.
            foreach (var series in mainChart.Series)
            {
                series.DataSeries = new StatisticalFilteredDataSeries { Algorithm = new StatisticalMeanMaxMinAlgorithm() };
            }

            selectionBehaviour = new SelectionBehaviour("Selection", this) { IsEnabled = false };
            selectionDataPresenter = new SelectionDataPresenter(this);
            selectionBehaviour.AnnotationDrawingStarted += SelectionBehaviourOnAnnotationDrawingStarted;
            selectionBehaviour.OnComputationDone += selectionDataPresenter.ShowSelectionData;

            var contextMenu = new ContextMenu();
            zoomMenuItem.Click += (sender, e) => SetMode(Mode.Zoom);
            panMenuItem.Click += (sender, e) => SetMode(Mode.Pan);
            selectionMenuItem.Click += (sender, e) => SetMode(Mode.Selection);
            var resetMenuItem = new MenuItem { Header = "Reset zoom" };
            resetMenuItem.Click += (sender, e) => ResetZoom();
            contextMenu.Items.Add(zoomMenuItem);
            contextMenu.Items.Add(panMenuItem);
            contextMenu.Items.Add(selectionMenuItem);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(resetMenuItem);

            // The context menu behaviour would open its menu on every button's release, so it stays
            // disabled; the menu it puts on the canvas opens on a right click.
            mainChart.Behaviour = new BehaviourManager
            {
                Behaviours =
                {
                    zoomBehaviour,
                    panBehaviour,
                    selectionBehaviour,
                    new ContextMenuBehaviour { Menu = contextMenu, IsEnabled = false }
                }
            };
            SetMode(Mode.Zoom);

            viewModel.PropertyChanged += ViewModelOnPropertyChanged;
            mainChart.XAxis.ZoomChanged += (sender, e) => UpdateVisiblePart();
            mainChart.PlotAreaChanged += UpdateVisiblePart;
            rangeControl.Resized += UpdateVisiblePart;
            rangeControl.PropertyChanged += RangeControlOnPropertyChanged;
        }

        public ISessionController SessionController
        {
            get { return (ISessionController)GetValue(SessionControllerProperty); }
            set { SetValue(SessionControllerProperty, value); }
        }

        /// <summary>
        /// Called by the main window, which gets the keys: Ctrl held down pans.
        /// </summary>
        public new void OnKeyDown(KeyEventArgs e)
        {
            if ((e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) && modeBeforeCtrl == null && mode != Mode.Pan)
            {
                modeBeforeCtrl = mode;
                SetMode(Mode.Pan);
            }
        }

        public new void OnKeyUp(KeyEventArgs e)
        {
            if ((e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl) && modeBeforeCtrl != null)
            {
                SetMode(modeBeforeCtrl.Value);
                modeBeforeCtrl = null;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            ResizeOccurred?.Invoke(sizeInfo);
        }

        /// <summary>
        /// One behaviour gets the left button; one being left mid-drag ends its drag.
        /// </summary>
        private void SetMode(Mode newMode)
        {
            mode = newMode;
            panBehaviour.CancelOperation();
            zoomBehaviour.CancelOperation();
            zoomBehaviour.IsEnabled = newMode == Mode.Zoom;
            panBehaviour.IsEnabled = newMode == Mode.Pan;
            selectionBehaviour.IsEnabled = newMode == Mode.Selection;
            zoomMenuItem.IsChecked = newMode == Mode.Zoom;
            panMenuItem.IsChecked = newMode == Mode.Pan;
            selectionMenuItem.IsChecked = newMode == Mode.Selection;
        }

        private void ResetZoom()
        {
            zoomBehaviour.DoResetZoom();
            selectionDataPresenter.CloseSelectionData();
            ResetOccurred?.Invoke();
        }

        private void SelectionBehaviourOnAnnotationDrawingStarted()
        {
            selectionDataPresenter.CloseSelectionData();
            // The annotation opens at the top of the plot area, where the selection starts.
            var canvas = mainChart.BehaviourCanvas;
            selectionDataPresenter.MousePointAtSelectionStart = canvas.TranslatePoint(new Point(Mouse.GetPosition(canvas).X, 0), this);
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Waveforms")
            {
                ShowWaveforms();
            }
        }

        /// <summary>
        /// Puts the first waveforms into the series, fits the axes to them and shows them whole.
        /// </summary>
        private void ShowWaveforms()
        {
            var waveforms = viewModel.Waveforms.Take(mainChart.Series.Count).ToList();
            sampleCounts = waveforms.Select(w => w.SampleCount).ToArray();
            for (var i = 0; i < mainChart.Series.Count; i++)
            {
                IDataSeries original = null;
                if (i < waveforms.Count)
                {
                    original = ChartUtilities.CreateDataSeries(waveforms[i]);
                    original.Title = ChartViewModel.GetSignalName(waveforms[i]);
                }

                ((FilteredDataSeries)mainChart.Series[i].DataSeries).OriginalDataSeries = original == null ? null : new FilteredDataSeries(original);
            }

            var xAxis = (LinearAxis)mainChart.XAxis;
            var yAxis = (LinearAxis)mainChart.YAxis;
            if (waveforms.Count == 0)
            {
                xAxis.Range = null;
                yAxis.Range = null;
            }
            else
            {
                ChartUtilities.SetMinAndMaxForXAxis(mainChart.Series, xAxis, 0);
                yAxis.Range = GetYRange(waveforms.Count);
                xAxis.Title = ChartUtilities.GetTimeLabel(waveforms[0].Key);
                zoomBehaviour.MinimumZoomScale = minimumVisibleSamples / Math.Max(minimumVisibleSamples, waveforms.Max(w => w.SampleCount));
            }
            yAxis.Title = string.Join(", ", waveforms.Select(ChartViewModel.GetSignalName));

            updatingRange = true;
            rangeControl.Range = xAxis.Range;
            updatingRange = false;
            ResetZoom();
            UpdateVisiblePart();
        }

        /// <summary>
        /// The Y range covering all shown series, each fitted as ChartUtilities does.
        /// </summary>
        private DoubleRange GetYRange(int seriesCount)
        {
            DoubleRange range = null;
            for (var i = 0; i < seriesCount; i++)
            {
                var seriesRange = new AxisRange();
                ChartUtilities.SetMinAndMaxForYAxis(((FilteredDataSeries)mainChart.Series[i].DataSeries).OriginalDataSeries, seriesRange, yAxisMargin, yAxisMargin);
                range = range == null
                            ? seriesRange.Range
                            : new DoubleRange(Math.Min(range.Minimum, seriesRange.Range.Minimum), Math.Max(range.Maximum, seriesRange.Range.Maximum));
            }
            return range;
        }

        /// <summary>
        /// After a zoom, pan or resize: about one drawn point per pixel of the visible part, and
        /// the range control showing that part.
        /// </summary>
        private void UpdateVisiblePart()
        {
            var xAxis = (LinearAxis)mainChart.XAxis;
            var width = Math.Max(1, mainChart.BehaviourCanvas.ActualWidth);
            for (var i = 0; i < sampleCounts.Length; i++)
            {
                ((StatisticalFilteredDataSeries)mainChart.Series[i].DataSeries).SampleSize = (int)(sampleCounts[i] * xAxis.Zoom.Scale / width);
            }

            if (rangeControl.Range != null && rangeControl.Range.Maximum > rangeControl.Range.Minimum)
            {
                rangeControl.UpdatePanBox(xAxis.VisibleRange);
            }
        }

        /// <summary>
        /// The range control was dragged: the chart shows the part it now covers.
        /// </summary>
        private void RangeControlOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var range = rangeControl.Range;
            var bounds = rangeControl.Bounds;
            if (updatingRange || e.PropertyName != "Bounds" || range == null || bounds == null || range.Maximum <= range.Minimum)
            {
                return;
            }

            var span = range.Maximum - range.Minimum;
            mainChart.XAxis.Zoom = new Zoom((bounds.Minimum - range.Minimum) / span, (bounds.Maximum - bounds.Minimum) / span);
        }

        /// <summary>
        /// Receives the range ChartUtilities fits for one series.
        /// </summary>
        private sealed class AxisRange : IAxisCommon
        {
            public DoubleRange Range { get; set; }
        }
    }
}
