using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using System.Windows.Threading;
using Seldanor.View.Domain;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Session;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.GUI.Views.MeasurementView;
using Seldanor.View.Language;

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
        private IDictionary<string, LiveValue> liveValues = new Dictionary<string, LiveValue>();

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
                FollowInstrumentController(false);
                instrumentController = value;
                FollowInstrumentController(true);
                LiveValues = new Dictionary<string, LiveValue>();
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
        /// The latest live value of each sensor of the instrument, by sensor key; replaced as a
        /// whole on each reading, so the probes' entries update.
        /// </summary>
        public IDictionary<string, LiveValue> LiveValues
        {
            get => liveValues;
            private set
            {
                liveValues = value;
                OnPropertyChanged("LiveValues");
            }
        }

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
            FollowInstrumentController(true);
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

        private void FollowInstrumentController(bool follow)
        {
            if (instrumentController == null)
            {
                return;
            }

            if (follow)
            {
                instrumentController.LocalErrorOccurred += InstrumentControllerOnLocalErrorOccurred;
                instrumentController.LiveValueReceived += InstrumentControllerOnLiveValueReceived;
            }
            else
            {
                instrumentController.LocalErrorOccurred -= InstrumentControllerOnLocalErrorOccurred;
                instrumentController.LiveValueReceived -= InstrumentControllerOnLiveValueReceived;
            }
        }

        /// <summary>
        /// An error of the instrument itself (a failed store, a failed set-up) is shown in a
        /// message box; an R1 meter reports it from its own thread.
        /// </summary>
        private void InstrumentControllerOnLocalErrorOccurred(string message)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => InstrumentControllerOnLocalErrorOccurred(message)));
                return;
            }

            DialogManager.ShowCustomMessageBox(message, Strings.Error_Title);
        }

        /// <summary>
        /// Keeps the latest live value of its sensor; null (an import mutes the instrument)
        /// clears them all. Live values come from the instrument's thread.
        /// </summary>
        private void InstrumentControllerOnLiveValueReceived(LiveValue liveValue)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => InstrumentControllerOnLiveValueReceived(liveValue)));
                return;
            }

            LiveValues = liveValue == null
                             ? new Dictionary<string, LiveValue>()
                             : new Dictionary<string, LiveValue>(LiveValues) { [liveValue.SensorKey] = liveValue };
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
            FollowInstrumentController(false);
            VmInstruments.Dispose();
            VmExcel.Dispose();
        }
    }
}
