using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using System.Windows.Threading;
using Seldanor.View.Domain;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Session;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.GUI.Views.MeasurementView;

namespace Seldanor.View.GUI.ViewModels
{
    /// <summary>
    /// View model of one session document: the session, the instrument linked to it, its
    /// measurement list, its instrument drop-down and its Excel export.
    /// </summary>
    public sealed class SessionViewModel : ViewModelBase, IDisposable
    {
        private readonly Dispatcher dispatcher;
        private IInstrumentController instrumentController;

        /// <summary>
        /// Raised by SelectAll; the session view selects every row of its measurement list.
        /// </summary>
        public event Action SelectAllMeasurements;

        /// <summary>
        /// Raised by the document's close button; the main window view model closes the session.
        /// </summary>
        public event Action<SessionViewModel> CloseRequested;

        public ISessionController SessionController { get; }

        public IInstrumentController InstrumentController
        {
            get => instrumentController;
            private set
            {
                instrumentController = value;
                VmMeasurementView.InstrumentController = value;
                VmInstruments.InstrumentController = value;
                OnPropertyChanged("InstrumentController");
            }
        }

        public SessionView View { get; set; }

        public MeasurementsViewModel VmMeasurementView { get; }

        public InstrumentsViewModel VmInstruments { get; }

        public ExcelViewModel VmExcel { get; }

        public ICommand CloseCommand { get; }

        /// <summary>
        /// The file name, or "Session n" for a session not saved yet; a star marks unsaved changes.
        /// </summary>
        public string Title
        {
            get
            {
                var title = string.IsNullOrEmpty(SessionController.FileName)
                                ? "Session " + SessionController.SessionNr
                                : Path.GetFileName(SessionController.FileName);
                return SessionController.SessionDirty ? title + " *" : title;
            }
        }

        public SessionViewModel(IDomain domain, ISessionController sessionController)
        {
            dispatcher = Dispatcher.CurrentDispatcher;
            SessionController = sessionController;
            instrumentController = sessionController.InstrumentController;

            VmExcel = new ExcelViewModel(sessionController.SpreadsheetController);
            VmMeasurementView = new MeasurementsViewModel(sessionController, VmExcel, instrumentController);
            // Needs SessionController, which it reads in its constructor.
            VmInstruments = new InstrumentsViewModel(domain, this, instrumentController);

            CloseCommand = new RelayCommand(param => CloseRequested?.Invoke(this));

            SessionController.PropertyChanged += SessionControllerOnPropertyChanged;
            SessionController.SessionDirtyChanged += SessionControllerOnSessionDirtyChanged;
            SessionController.MeasurementReceivedFromInstrument += SessionControllerOnMeasurementReceivedFromInstrument;
        }

        public void ConnectInstrument(string name, ConnectionType connectionType)
        {
            SessionController.ConnectInstrument(name, connectionType);
        }

        public void SelectAll()
        {
            VmMeasurementView.SelectAllMeasurements();
            SelectAllMeasurements?.Invoke();
        }

        private void SessionControllerOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The session controller may report from an instrument or file thread.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => SessionControllerOnPropertyChanged(sender, e)));
                return;
            }

            if (e.PropertyName == "InstrumentController")
            {
                InstrumentController = SessionController.InstrumentController;
            }
            else if (e.PropertyName == "FileName")
            {
                OnPropertyChanged("Title");
            }
        }

        private void SessionControllerOnSessionDirtyChanged()
        {
            OnPropertyChanged("Title");
        }

        /// <summary>
        /// A measurement with a general error shows it in the global error window, which closes
        /// itself once a measurement without one arrives.
        /// </summary>
        private void SessionControllerOnMeasurementReceivedFromInstrument(IMeasurement measurement)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => SessionControllerOnMeasurementReceivedFromInstrument(measurement)));
                return;
            }

            if (measurement.ErrorName != null)
            {
                DialogManager.ShowGlobalErrorWindow(measurement, SessionController);
            }
        }

        public void Dispose()
        {
            SessionController.PropertyChanged -= SessionControllerOnPropertyChanged;
            SessionController.SessionDirtyChanged -= SessionControllerOnSessionDirtyChanged;
            SessionController.MeasurementReceivedFromInstrument -= SessionControllerOnMeasurementReceivedFromInstrument;
            VmInstruments.Dispose();
            VmExcel.Dispose();
        }
    }
}
