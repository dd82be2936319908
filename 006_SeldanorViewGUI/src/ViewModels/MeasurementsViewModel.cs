/*
 * Backs the measurement list of one session and passes the user's selection on to the session
 * controller. Changing the selected measurement fills PanelValues from the controller's current
 * panel layout, and changes to the layout list pick the layout with the most keys. CanExport is
 * worked out again when the selection changes and when the spreadsheet controller reports a change
 * of Connected. The commands export the selected measurements to the spreadsheet, delete them
 * after a confirmation, and replace the selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Seldanor.View.Domain;
using Seldanor.View.Domain.ExcelConnection;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Session;
using Seldanor.View.GUI.Dialogs;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.GUI.Views.MeasurementView;

namespace Seldanor.View.GUI.ViewModels
{
    public sealed class MeasurementsViewModel : ViewModelBase
    {
        /// <summary>
        /// One value for each key of the current panel layout that has one; null when no
        /// measurement is selected.
        /// </summary>
        private IList<MeasurementValue> panelValues;
        private PanelLayout largestPanelLayout;
        private readonly ExcelViewModel excelViewModel;
        private bool canExport;
        /// <summary>
        /// Captured once the constructor has finished subscribing; SelectionChanged adds
        /// measurements only on this dispatcher's thread.
        /// </summary>
        private readonly Dispatcher dispatcher;
        private IInstrumentController myInstrumentController;

        public ICommand SelectedMeasurementsChanged { get; set; }
        public ICommand SelectedMeasurementExported { get; set; }
        public ICommand SelectedMeasurementDeleted { get; set; }

        public ISessionController SessionController { get; set; }
        public ISpreadsheetController SpreadsheetController { get; set; }

        /// <summary>
        /// The dose bar receives the controller before this view model stores it and raises the
        /// change.
        /// </summary>
        public IInstrumentController InstrumentController
        {
            get => myInstrumentController;
            set
            {
                DoseBarViewModel.InstrumentController = value;
                myInstrumentController = value;
                OnPropertyChanged("InstrumentController");
            }
        }

        public PanelLayout LargestPanelLayout
        {
            get => largestPanelLayout;
            set
            {
                largestPanelLayout = value;
                OnPropertyChanged("LargestPanelLayout");
            }
        }

        public IList<MeasurementValue> PanelValues
        {
            get => panelValues;
            set
            {
                panelValues = value;
                OnPropertyChanged("PanelValues");
            }
        }

        public bool CanExport
        {
            get => canExport;
            set
            {
                canExport = value; 
                OnPropertyChanged("CanExport");
            }
        }
        
        public IMeasurementView MeasurementView 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// True only for an X2Controller that is connected to a survey.
        /// </summary>
        public bool ShouldAlwaysScrollToAddedMeasurement => InstrumentController is X2Controller && InstrumentController.IsConnectedToSurvey;

        public DoseBarViewModel DoseBarViewModel { get; }

        /// <summary>
        /// CanExport is computed once after subscribing, because changes made earlier raised no
        /// events here. LargestPanelLayout stays null until the layout list changes.
        /// </summary>
        public MeasurementsViewModel(ISessionController sessionController, ExcelViewModel excelViewModel, IInstrumentController instrumentController) 
        {
            DoseBarViewModel = new DoseBarViewModel(instrumentController);
            this.InstrumentController = instrumentController;
            this.SessionController = sessionController;
            
            this.excelViewModel = excelViewModel;
            this.SpreadsheetController = excelViewModel.SpreadsheetController;

            this.SelectedMeasurementExported = new RelayCommand(param => this.ExportSelectedMeasurements());
            this.SelectedMeasurementDeleted = new RelayCommand(param => this.DeleteSelectedMeasurements());
            this.SelectedMeasurementsChanged = new RelayCommand(SelectionChanged);
             
            this.SessionController.Session.PanelLayouts.CollectionChanged += this.PanelLayoutsOnCollectionChanged;
            this.SessionController.PropertyChanged += this.SessionControllerOnPropertyChanged;
            this.SpreadsheetController.PropertyChanged += this.SpreadsheetControllerOnPropertyChanged;
            this.UpdateForMissedEvents();

            dispatcher = Dispatcher.CurrentDispatcher;
        }

        private void UpdateForMissedEvents()
        {
            this.UpdateCanExportProperty();
        }

        private void ExportSelectedMeasurements()
        {
            excelViewModel.ExportMeasurements(SessionController.SelectedMeasurements);
        }

        /// <summary>
        /// Sends all of the session's measurements through the same path as a selection from the
        /// view.
        /// </summary>
        public void SelectAllMeasurements() { SelectionChanged(SessionController.Session.Measurements.GetEnumerator()); }

        /// <summary>
        /// Deletes only when the user answers Yes.
        /// </summary>
        public void DeleteSelectedMeasurements()
        {
            CustomDialogResult result = GetDeleteConfirmResult();

            if (result == CustomDialogResult.Yes)
            {
                this.PerformDeleteOnSelectedMeasurements();
            } 
        }

        private static CustomDialogResult GetDeleteConfirmResult()
        {
            return DialogManager.ShowCustomMessageBox(
                Language.Strings.ListViewDataGrid_Delete_the_currently_selected_rows,
                Language.Strings.ListViewDataGrid_Delete_row_confirmation,
                System.Windows.Forms.MessageBoxButtons.YesNo);
        }

        private void PerformDeleteOnSelectedMeasurements()
        {
            SessionController.DeleteSelectedMeasurements();
        }
        
        private void SessionControllerOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Every other property change is ignored.
            if (!propertyChangedEventArgs.PropertyName.Equals("SelectedMeasurement")) return;
            var selectedMeasurement = ((ISessionController)sender).SelectedMeasurement;

            PanelValues = GetPanelValues(selectedMeasurement);
        }

        /// <summary>
        /// Follows the layout's key order and takes the first scaled value that belongs to each
        /// key. Keys with no value are skipped: for keys A, B and C with values only for A and C,
        /// two entries result.
        /// </summary>
        private List<MeasurementValue> GetPanelValues(IMeasurement selectedMeasurement)
        {
            if (selectedMeasurement == null) return null;
            var panelValues = new List<MeasurementValue>();

            foreach (var panelKey in SessionController.CurrentPanelLayout.Keys)
            {
                foreach (var measurementValue in selectedMeasurement.ScaledValues)
                {
                    if (!measurementValue.IsBelongingToPanelLayoutKey(panelKey)) continue;
                    panelValues.Add(measurementValue);
                    break;
                }
            }

            return panelValues;
        }

        private void SpreadsheetControllerOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (!propertyChangedEventArgs.PropertyName.Equals("Connected")) return;
            this.UpdateCanExportProperty();
        }

        /// <summary>
        /// Picks the layout with the most keys, and the first one wins a tie. The start at
        /// int.MinValue lets even a layout with no keys be picked; an empty list gives null.
        /// </summary>
        private void PanelLayoutsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            int maxKeyLength = int.MinValue;
            PanelLayout currentPanelLayout = null;
            foreach (var panelLayout in SessionController.Session.PanelLayouts)
            {
                if (maxKeyLength >= panelLayout.Keys.Count) continue;
                maxKeyLength = panelLayout.Keys.Count;
                currentPanelLayout = panelLayout;
            }
            LargestPanelLayout = currentPanelLayout;
        }

        /// <summary>
        /// The parameter must be an IEnumerator over IMeasurement items. Called from another
        /// thread, CheckAccess is false, so the selection stays empty after the clear. The
        /// Send-priority Invoke runs synchronously.
        /// </summary>
        private void SelectionChanged(object selectedMeasurements)
        {
            SessionController.SelectedMeasurements.Clear();
            System.Collections.IEnumerator enumerator = (System.Collections.IEnumerator) selectedMeasurements;
            
            while (enumerator.MoveNext())
            {
                try
                {
                    var measurement = (IMeasurement)enumerator.Current;
                    if (dispatcher.CheckAccess())
                    { 
                        dispatcher.Invoke(() =>
                        {
                              SessionController.SelectedMeasurements.Add(measurement);
                        }, DispatcherPriority.Send);
                    }
                       
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    Console.WriteLine(e.StackTrace);
                }
            }
            UpdateCanExportProperty();
        }

        private void UpdateCanExportProperty()
        {
            // Export needs a selection containing at least one completed measurement; the export
            // connects to Excel itself (ExcelViewModel.ExportMeasurements).
            CanExport = SessionController.SelectedMeasurements.Count > 0 && OnlyCompletedMeasurements.GetOnlyCompletedMeasurements(SessionController.SelectedMeasurements).Any();
        }
    }
}
