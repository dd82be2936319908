/*
 * Code-behind for a session layout that stacks the measurement view, the chart and the measurement
 * information in three rows of the MeasureColumn grid. Each panel's resizable header collapses its
 * row to a fixed height or restores it. Size changes of the measurement panel are passed to that
 * panel and to MeasurementsViewSizeChanged subscribers. The view attaches itself to whichever
 * SessionViewModel is its DataContext and relays the model's select-all request to the measurement
 * panel. It reacts to main window resizes by releasing the grid's fixed size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Seldanor.View.GUI.ViewModels;
using Seldanor.View.GUI.Views.Chart;
using static Seldanor.View.GUI.Views.Common.ResizableHeader;
using Seldanor.View.GUI.Views.ConnectedSystems;
using Seldanor.View.GUI.Views.MeasurementInformation;

namespace Seldanor.View.GUI.Views.MeasurementView
{
    /// <summary>
    /// Interaction logic for SessionView.xaml
    /// </summary>
    public partial class SessionView
    {
        public event Action<Size> MeasurementsViewSizeChanged;

        /// <summary>
        /// Collapsed heights in pixels: 28 for the measurement and chart rows, 22 for the
        /// information row.
        /// </summary>
        private readonly GridLength minimizedGridLength = new GridLength(1 * 28);
        private readonly GridLength minimizedGridLengthForInformation = new GridLength(1 * 22);
        private const int resizeableHeaderHeight = 28;
        private const int resizeableHeaderHeightForChart = 22;
        private const int measurementInformationIndex = 2;
        /// <summary>
        /// Height of the information row saved on collapse, so expanding restores the last height
        /// instead of a star share.
        /// </summary>
        private GridLength restoreMeasurementInformationHeight;

        public SessionView()
        {
            InitializeComponent();

            measurementViewPanel.resizableHeader.Resize = MeasurementViewResized;
            measurementViewPanel.SizeChanged += MeasurementViewPanelOnSizeChanged;

            measurementInformationPanel.resizableHeader.Resize = MeasurementInformationResized;
            chartPanel.resizableHeader.Resize = ChartPanelResized;

            // Handles a DataContext already present at construction; later changes arrive through
            // OnDataContextChanged.
            SetDataContextBindings(null);
            DataContextChanged += OnDataContextChanged;

            ((MainWindow) Application.Current.MainWindow).WindowWasResized += SessionViewWindowWasResized;
            // The measurement panel's bool enables or disables the information panel.
            measurementViewPanel.UpdateUpDownHandler += OnUpdateUpDownHandler;
        }

        private void OnUpdateUpDownHandler(object sender, bool e)
        {
            measurementInformationPanel.IsEnabled = e;
        }

        private void SessionViewWindowWasResized()
        {
            // NaN clears the explicit size that MeasureColumnOnSizeChanged pins, letting the grid
            // lay out again for the new window size.
            MeasureColumn.Height = double.NaN;
            MeasureColumn.Width = double.NaN;
            // The selected row is scrolled back into view afterwards, since the relayout can move
            // it.
            if (measurementViewPanel.listGrid.SelectedItem != null)
                measurementViewPanel.listGrid.ScrollIntoView(measurementViewPanel.listGrid.SelectedItem);
        }

        private void SetDataContextBindings(SessionViewModel oldViewModel)
        {
            if (oldViewModel != null)
            {
                UnregisterViewEvent(oldViewModel);
            }

            // A DataContext that is not a SessionViewModel leaves the view unattached once the old
            // model has been released.
            var viewModel = DataContext as SessionViewModel;
            if (viewModel == null)
            {
                return;
            }
            
            // The model receives a reference to this view, which is replaced but never cleared
            // when the context changes.
            viewModel.View = this;
            viewModel.SelectAllMeasurements += ViewModelOnSelectAllMeasurements;
        }

        public void UnregisterViewEvent(SessionViewModel viewModel)
        {
            viewModel.SelectAllMeasurements -= ViewModelOnSelectAllMeasurements;
        }

        private void ViewModelOnSelectAllMeasurements()
        {
            measurementViewPanel.SelectAllMeasurements();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            SetDataContextBindings(dependencyPropertyChangedEventArgs.OldValue as SessionViewModel);
        }

        private void ResizeGrid(int index, GridLength gridLength)
        {
            MeasureColumn.RowDefinitions[index].Height = gridLength;
        }

        private void MeasurementViewResized(DirectionEnum direction)
        {
            // Down collapses row 0 to 28 pixels; any other direction gives it one star share, and
            // the chart row below follows the same rule.
            ResizeGrid(0, direction == DirectionEnum.Down 
                            ? minimizedGridLength 
                            : new GridLength(1.0, GridUnitType.Star));
        }

        private void ChartPanelResized(DirectionEnum direction)
        {
            ResizeGrid(1, direction == DirectionEnum.Down 
                            ? minimizedGridLength 
                            : new GridLength(1.0, GridUnitType.Star));
        }

        private void MeasurementInformationResized(DirectionEnum direction)
        {
            // The current height is saved only on Down, so expanding without an earlier collapse
            // restores whatever the field already held.
            if (direction == DirectionEnum.Down) restoreMeasurementInformationHeight = MeasureColumn.RowDefinitions[measurementInformationIndex].Height;
            ResizeGrid(measurementInformationIndex, direction == DirectionEnum.Down
                                                        ? minimizedGridLengthForInformation
                                                        : restoreMeasurementInformationHeight);
        }

        private void MeasurementViewPanelOnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            // The panel updates its grid before subscribers are told the new size.
            measurementViewPanel.UpdateGridSize();
            
            MeasurementsViewSizeChanged?.Invoke(sizeChangedEventArgs.NewSize);
        }

        /// <summary>
        /// Pins the grid to its new size after every change; SessionViewWindowWasResized undoes
        /// this by resetting both values to NaN.
        /// </summary>
        private void MeasureColumnOnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ((Grid) sender).Width = e.NewSize.Width;
            ((Grid) sender).Height = e.NewSize.Height;
        }
    }
}
