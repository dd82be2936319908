/*
 * Backs a dialog that lists the sessions stored on a connected instrument by calendar day and
 * imports the measurements of the sessions the user picks. Choosing an instrument prepares it for
 * import, makes its session active, fetches its session list and resets the selected day.
 * Resetting the day starts a background walk over that list: the walk marks every day that has a
 * session in ActiveDates and puts the sessions of the selected day into
 * CurrentDayMeasurementsSeries. Walks run one at a time under sessionReadLock and share a
 * per-instrument session cache, and changes to bound collections are sent to the dispatcher. The
 * import command attaches handlers to the controller and passes it the ids of measurements not yet
 * present locally; the handlers detach themselves and refresh the list when the import ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Seldanor.View.Domain;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.GUI.Dialogs;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.Language;

namespace Seldanor.View.GUI.ViewModels
{
    public sealed class MeasurementBrowserViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Start of the 24-hour window that InIntervalForSelectedDate tests; choosing an instrument
        /// sets it to today's midnight.
        /// </summary>
        private DateTime mySelectedDay;
        /// <summary>
        /// Pairs of session id and start time from the selected instrument, walked in list order;
        /// null while no instrument is selected.
        /// </summary>
        private ReadOnlyCollection<KeyValuePair<string, DateTime>> myAvailableMeasurementSeries;
        private readonly ConnectionsHandler myConnectionsHandler;
        private ObservableCollection<IInstrumentController> myConnectedInstrumentControllers;
        private IInstrumentController mySelectedInstrumentController;
        private ObservableCollection<DateTime> myActiveDates;
        /// <summary>
        /// The dispatcher of the thread that built the view model, used by worker tasks to reach
        /// bound collections and windows.
        /// </summary>
        private readonly Dispatcher myDispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// True from the start of an import until it completes or fails; it disables the import
        /// command and tells cancel whether to ask the controller to stop.
        /// </summary>
        private bool myImporting;
        /// <summary>
        /// Set by Dispose; a running walk stops at its next series, and errors raised while closing
        /// end the walk without a message.
        /// </summary>
        private bool isClosing;

        private readonly IDomain myDomain;
        private ObservableCollection<SimpleSession> myCurrentDayMeasurementsSeries;
        /// <summary>
        /// Trimming happens before each add, so the cache can reach 501 entries: at 501 it drops
        /// one to 500, then adds one.
        /// </summary>
        private const int sessionCacheSize = 500;

        /// <summary>
        /// Not a real property; the view is notified under this name after a walk ends.
        /// </summary>
        public static string MeasurementListUpdatedString => "MeasurementListUpdated";

        /// <summary>
        /// Filled by SelectionChanged with only the sessions that are not fully imported, and
        /// cleared after each import.
        /// </summary>
        public List<SimpleSession> SelectedSessions { get; set; }

        /// <summary>
        /// When false, the dialog is tied to the instrument it opened with, and any later change of
        /// instrument closes it with DialogResult false.
        /// </summary>
        public bool SelectInstrumentControllerEnabled { get; }

        public event EventHandler OnRequestClose;

        public ICommand SelectedMeasurementsChanged { get; set; }

        public ICommand GetSelectedMeasurementsCommand { get; set; }

        public ICommand CancelMeasurementsCommand { get; set; }

        /// <summary>
        /// Serializes walks, and with them all use of sessionCache and walkedInstrumentController.
        /// </summary>
        private readonly object sessionReadLock = new object();

        /// <summary>
        /// Taken on the dispatcher thread around changes to the day list and closing of the
        /// progress window.
        /// </summary>
        private readonly object sessionUpdateLock = new object();

        private bool? myDialogResult;

        /// <summary>
        /// Raises a change only when the value differs; false is set when an import fails or when a
        /// locked instrument selection is changed.
        /// </summary>
        public bool? DialogResult
        {
            get
            {
                return myDialogResult;
            }
            private set
            {
                if (myDialogResult == value)
                {
                    return;
                }

                myDialogResult = value;
                OnPropertyChanged("DialogResult");
            }
        }

        /// <summary>
        /// Dates that have at least one session, shown as marked days on the calendar.
        /// </summary>
        public ObservableCollection<DateTime> ActiveDates
        {
            get => myActiveDates;
            private set
            {
                if (myActiveDates == value)
                {
                    return;
                }

                myActiveDates = value;
                OnPropertyChanged("ActiveDates");
            }
        }

        public ObservableCollection<SimpleSession> CurrentDayMeasurementsSeries
        {
            get
            {
                return myCurrentDayMeasurementsSeries;
            }
            set
            {
                myCurrentDayMeasurementsSeries = value;
                OnPropertyChanged("CurrentDayMeasurementsSeries");
            }
        }

        /// <summary>
        /// Re-raises ActiveDates on every add or clear, so bindings that watch only the property
        /// refresh too.
        /// </summary>
        private void ActiveDatesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("ActiveDates");
        }

        /// <summary>
        /// Default view of ConnectedInstrumentControllers, live-sorted by DisplayId; it is rebuilt
        /// each time the collection is replaced.
        /// </summary>
        public ICollectionViewLiveShaping ConnectedInstrumentControllesView { get; set; }

        /// <summary>
        /// Sessions already fetched from walkedInstrumentController, oldest first.
        /// </summary>
        private readonly List<SimpleSession> sessionCache = new List<SimpleSession>();

        /// <summary>
        /// The instrument the running walk reads and the session cache holds; walks run one at a
        /// time under sessionReadLock.
        /// </summary>
        private IInstrumentController walkedInstrumentController;

        /// <summary>
        /// Replacing the collection rebuilds the sorted view before the change is raised.
        /// </summary>
        public ObservableCollection<IInstrumentController> ConnectedInstrumentControllers
        {
            get => myConnectedInstrumentControllers;
            set
            {
                if (myConnectedInstrumentControllers == value)
                {
                    return;
                }

                myConnectedInstrumentControllers = value;

                SetInstrumentList();
                OnPropertyChanged("ConnectedInstrumentControllers");
            }
        }

        public IInstrumentController SelectedInstrumentController
        {
            get => mySelectedInstrumentController;
            set
            {
                if (mySelectedInstrumentController == value)
                {
                    return;
                }

                // With selection locked and an instrument already chosen, the field is left
                // unchanged and the dialog is closed with false.
                if (mySelectedInstrumentController != null && !SelectInstrumentControllerEnabled)
                {
                    DialogResult = false;
                }
                else
                {
                    // The next walk shows the progress window because this is the first load for
                    // the new instrument.
                    isCalenderLoaded = false;
                    // An instrument is prepared for import while selected and reset when left,
                    // unless it has disconnected (no session controller): its controller is gone.
                    if (mySelectedInstrumentController?.SessionController != null)
                        mySelectedInstrumentController.ResetAfterImport();
                    mySelectedInstrumentController = value;
                    value?.PrepareForImport();
                    myDomain.SessionsHandler.SetActiveSessionByInstrumentController(value);
                    myAvailableMeasurementSeries = SelectedInstrumentController?.GetSessionList();

                    // Removes the old instrument's days; the SelectedDay assignment then starts
                    // the walk for the new list.
                    ActiveDates.Clear();
                    SelectedDay = DateTime.Now.Date;

                    OnPropertyChanged("SelectedInstrumentController");
                }
            }
        }

        /// <summary>
        /// The setter has no equality check, so even assigning the same day starts a new walk.
        /// </summary>
        public DateTime SelectedDay
        {
            get => mySelectedDay;
            set
            {
                mySelectedDay = value;

                UpdateWindowAndMeasurementList();
            }
        }

        /// <summary>
        /// The dispatcher call is synchronous inside a worker task; finally makes sure the list
        /// update and the SelectedDay notification run even if activating the main window throws.
        /// </summary>
        private void UpdateWindowAndMeasurementList()
        {
            Task.Run(() => {
                Application.Current.Dispatcher.Invoke(() => {
                    try
                    {
                        Application.Current.MainWindow.Activate();
                    }
                    finally
                    {
                        UpdateMeasurementList();
                        OnPropertyChanged("SelectedDay");
                    }
                });
            });
        }

        /// <summary>
        /// The command parameter must be an IEnumerator over SimpleSession items. Fully imported
        /// sessions are left out, so selecting only those leaves the import command disabled.
        /// </summary>
        private void SelectionChanged(object selectedMeasurements)
        {
            SelectedSessions.Clear();
            var enumerator = (System.Collections.IEnumerator)selectedMeasurements;
            while (enumerator.MoveNext())
            {
                if (!IsSessionImported((SimpleSession)enumerator.Current))
                {
                    SelectedSessions.Add((SimpleSession)enumerator.Current);
                }
            }
        }

        private bool IsSessionImported(SimpleSession session)
        {
            var measurementsInSession = session.MeasurementIds.Count;
            var nrOfImportedMeasurements = CountImportedMeasurementOf(session);

            // A session counts as imported once at least as many completed measurements with
            // its id exist locally as it lists; an empty session (0 ids) is therefore always
            // treated as imported.
            return nrOfImportedMeasurements >= measurementsInSession;
        }

        /// <summary>
        /// Requires a selected instrument that has a session controller. Only completed
        /// measurements are counted, matched by the session id in their context.
        /// </summary>
        private int CountImportedMeasurementOf(SimpleSession session)
        {
            var count = 0;
            foreach (var importedMeasurement in SelectedInstrumentController?.SessionController.Session.Measurements)
            {
                if (importedMeasurement.Type != MeasurementType.Completed)
                {
                    continue;
                }

                var sessionId = importedMeasurement.MeasurementContext.SessionId;
                if (sessionId.Equals(session.Id))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// The instrument is captured here, so the worker can tell whether the selection changed
        /// while it ran. The progress window appears only on the first walk after an instrument is
        /// chosen.
        /// </summary>
        private void UpdateMeasurementList()
        {
            CurrentDayMeasurementsSeries.Clear();
            // A default pair has a null key, so the first series skips the span check.
            var lastSeries = new KeyValuePair<string, DateTime>();
            var instrumentController = SelectedInstrumentController;

            if (!isCalenderLoaded)
                ProgressManager.Show(Application.Current.MainWindow, Strings.ProgressManager_LoadingMeasurements, true, false);
            Task.Run(() => {

                lock (sessionReadLock)
            {
                // Sessions read from another instrument are not this one's.
                if (walkedInstrumentController != instrumentController)
                    sessionCache.Clear();
                walkedInstrumentController = instrumentController;
                if (myAvailableMeasurementSeries != null)
                {
                    var countAvailableMeasurementSeries = myAvailableMeasurementSeries.Count;
                    var countSeriesProgress = 0;

                    foreach (var series in myAvailableMeasurementSeries)
                    {
                        // A walk for an instrument no longer selected stops; the walk started for
                        // the new one follows it.
                        if (isClosing || walkedInstrumentController != SelectedInstrumentController)
                        {
                            return;
                        }

                        // Integer percent of series reached: with 3 series the steps are 33, 66,
                        // 100.
                        Application.Current.Dispatcher.Invoke(
                            () => UpdateProgress(++countSeriesProgress * 100 / countAvailableMeasurementSeries));

                        var sessionStartDate = series.Value;

                        // The span check runs when the start day changes, so only the last series
                        // of each run of equal start days is checked. For A and B on day 1 and C
                        // on day 3, B is checked when C is reached, and A is not checked.
                        if (!(string.IsNullOrEmpty(lastSeries.Key)) && lastSeries.Value.Date != sessionStartDate.Date)
                        {
                            if (!HandlePossibleLongSession(lastSeries))
                            {
                                HandleAfterUpdate();
                                return;
                            }
                        }

                        // Each series marks its own start time and is listed if it falls on the
                        // selected day.
                        if (!UpdateForOneSeries(sessionStartDate, series.Key))
                        {
                            HandleAfterUpdate();
                            return;
                        }
                        // Handle last selected day to start session 
                        if (series.Key == myAvailableMeasurementSeries.Last().Key)
                        {
                            if (!HandlePossibleLongSession(series))
                            {
                                HandleAfterUpdate();
                                return;
                            }
                        }
                        
                        // Becomes the series whose span is checked when the start day next
                        // changes.
                        lastSeries = series;
                    }
                }
                    
                    // Reached after a full walk, or at once when there is no session list; it
                    // closes the progress window and notifies the view.
                    HandleAfterUpdate();
            }
            });
        }

        private static readonly DateTime minCalenderDate = new DateTime(2000, 1, 1);
        private bool isCalenderLoaded;
        /// <summary>
        /// Marks the calendar as loaded, so later walks for the same instrument, such as a day
        /// change, run without the progress window.
        /// </summary>
        private void HandleAfterUpdate()
        {
            
                isCalenderLoaded = true;
            
            myDispatcher.Invoke(() =>
            {
                lock (sessionUpdateLock)
                {
                    OnPropertyChanged(MeasurementListUpdatedString);
                    ProgressManager.Close();
                }
            });
         }
        /// <summary>
        /// OnRequestClose is raised without a null check, so a subscriber must be attached before
        /// cancel can run.
        /// </summary>
        private void HandleAfterClose()
        {
            isCalenderLoaded = true;
            myDispatcher.Invoke(() =>
            {
                lock (sessionUpdateLock)
                {
                    ProgressManager.Close();
                }
            });
            OnRequestClose(this, new EventArgs());
        }
        
        private static void UpdateProgress(int progress)
        {
            ProgressManager.SetProgress(progress);
        }

        /// <summary>
        /// Returns false to stop the walk. Sessions with no measurements, or none at all, need no
        /// extra days.
        /// </summary>
        private bool HandlePossibleLongSession(KeyValuePair<string, DateTime> series)
        {
            SimpleSession session;
            try
            {
                session = GetSimpleSessionWithCache(series.Key, series.Value);
            }
            catch (System.IO.IOException) when (!isClosing)
            {
                // As in UpdateForOneSeries: the device is gone, so the walk stops and the progress
                // window closes.
                myDispatcher.Invoke(() => DialogManager.ShowCustomMessageBox(Strings.Error_BU_DisconnectedDuringTransfer,
                    System.Windows.Forms.MessageBoxButtons.OK));
                return false;
            }
            catch when (isClosing)
            {
                return false;
            }

            //If session contains no measurements we dont bother working with it
            if (session == null || session.MeasurementIds.Count == 0)
                return true;
            // A stop date earlier than the start but later than 2000-01-01 is taken as real, so
            // only the stop day and the start day are marked.
            if ((session.StopDate < session.StartDate) && (session.StopDate > minCalenderDate))
            {
                    if (!UpdateForOneSeries(session.StopDate.Date, series.Key))
                        return false;
                    if (!UpdateForOneSeries(session.StartDate.Date, series.Key))
                        return false;
                 return true;
            }
            else
            {
                // Otherwise a stop date before the start counts as still running up to now. For a
                // start on day 1 at 10:00 and a stop on day 3 at 08:00, days 2 and 3 are marked,
                // because day 3 at midnight is not past the stop day.
                var currentDate = session.StopDate < session.StartDate ? DateTime.Now : session.StopDate.Date;
                var nextDate = session.StartDate.Date.AddDays(1);
                while (nextDate <= currentDate)
                {
                    if (!UpdateForOneSeries(nextDate, series.Key))
                        return false;
                    nextDate = nextDate.AddDays(1);
                }

                return true;
            }


        }

        /// <summary>
        /// Marks a date on the calendar and, if it falls on the selected day, lists the session
        /// there. Returns false only when fetching fails, which ends the walk.
        /// </summary>
        private bool UpdateForOneSeries(DateTime date, string seriesKey)
        {
            // ActiveDates is bound to the calendar, so it is changed on the dispatcher thread,
            // and only for the instrument still selected.
            myDispatcher.Invoke(() =>
            {
                if (walkedInstrumentController == SelectedInstrumentController && !ActiveDates.Contains(date))
                {
                    ActiveDates.Add(date);
                }
            });

            // Dates outside the selected day only mark the calendar and fetch nothing.
            if (!InIntervalForSelectedDate(date))
            {
                return true;
            }

            try
            {
                var session = GetSimpleSessionWithCache(seriesKey, date);

                if (session == null)
                {
                    return true;
                }

                myDispatcher.Invoke(delegate {
                    lock (sessionUpdateLock)
                    {
                        // A session spanning several days reaches this point once per day, so it
                        // is added only if no entry has its id.
                        if (walkedInstrumentController == SelectedInstrumentController && CurrentDayMeasurementsSeries.All(t => t.Id != session.Id))
                        {
                            CurrentDayMeasurementsSeries.Add(session);
                        }
                    }
                });

            }
            catch (System.IO.IOException) when (!isClosing)
            {
                // This runs on a worker task; the message box is a window, made on the dispatcher thread.
                myDispatcher.Invoke(() => DialogManager.ShowCustomMessageBox(Strings.Error_BU_DisconnectedDuringTransfer,
                    System.Windows.Forms.MessageBoxButtons.OK));
                return false;
            }
            catch (System.Exception) when (isClosing)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called only from the walk, under sessionReadLock. A cache hit does not refresh an
        /// entry's age, so trimming removes the entries added first. When the controller returns
        /// nothing, a placeholder with no measurement ids and equal start and stop is cached
        /// instead. The span check then skips it, and selection treats it as imported.
        /// </summary>
        private SimpleSession GetSimpleSessionWithCache(string key, DateTime sessionDateTime)
        {

            // Ids are added only after a miss, so each id is held once and SingleOrDefault finds
            // at most one.
            SimpleSession cacheSession = sessionCache.SingleOrDefault(t => t.Id == key);
            if (cacheSession != null)
            {
                return cacheSession;
            }

            while (sessionCache.Count > sessionCacheSize)
            {
                sessionCache.RemoveAt(0);
            }

            SimpleSession session = walkedInstrumentController?.GetSession(key);
            if (session == null)
            {
                session = new SimpleSession()
                {
                    Id = key,
                    MeasurementIds = new List<MeasurementIdentifier>(),
                    SensorKey = "",
                    SensorName = "",
                    StartDate = sessionDateTime,
                    StopDate = sessionDateTime
                };
            }
            sessionCache.Add(session);

            return session;
        }

        /// <summary>
        /// Half-open window: with SelectedDay at midnight of day 5, day 5 at 00:00 is inside and
        /// day 6 at 00:00 is not.
        /// </summary>
        private bool InIntervalForSelectedDate(DateTime startDate)
        {
            return startDate.Ticks >= SelectedDay.Ticks && startDate.Ticks < SelectedDay.AddHours(24).Ticks;
        }

        private bool GetSelectedMeasurementsCanExecute(object obj)
        {
            return !myImporting && SelectedSessions.Any();
        }

        /// <summary>
        /// Handlers are attached before RetrieveMeasurements so its events reach this view model;
        /// the completed and error handlers detach them again.
        /// </summary>
        private void GetSelectedMeasurementsExecute(object obj)
        {
            myImporting = true;
            if (SelectedInstrumentController != null)
            {
                SelectedInstrumentController.TaskCompleted += SelectedInstrumentControllerTaskCompleted;
                SelectedInstrumentController.ErrorOccurred += SelectedInstrumentControllerOnErrorOccurred;
                SelectedInstrumentController.ProgressChanged += ProgressManager.SetProgress;

                SelectedInstrumentController.RetrieveMeasurements(GetUnimportedMeasurements());
            }

            ProgressManager.Show(Application.Current.MainWindow, Strings.ProgressManager_ImportingFromBU, true, false);
        }

        private static bool CancelMeasurementsCanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Closes the progress window and requests closing, then runs the completion handler
        /// directly to detach the handlers and reset the import state.
        /// </summary>
        private void CancelMeasurementsExecute(object obj)
        {
            // A cancel request stays with the controller until an import reads it.
            if (myImporting)
                SelectedInstrumentController?.CancelImport();
            HandleAfterClose();
            SelectedInstrumentControllerTaskCompleted();
        }

        /// <summary>
        /// Detaches the same three handlers as completion, then closes the dialog with false.
        /// </summary>
        private void SelectedInstrumentControllerOnErrorOccurred(Exception exception, string message)
        {
            if (SelectedInstrumentController != null)
            {
                SelectedInstrumentController.TaskCompleted -= SelectedInstrumentControllerTaskCompleted;
                SelectedInstrumentController.ErrorOccurred -= SelectedInstrumentControllerOnErrorOccurred;
                SelectedInstrumentController.ProgressChanged -= ProgressManager.SetProgress;
            }

            myImporting = false;
            DialogResult = false;
        }

        /// <summary>
        /// Detaches from the controller still selected, clears the selection and walks again, so
        /// imported sessions no longer count as selectable.
        /// </summary>
        private void SelectedInstrumentControllerTaskCompleted()
        {
            if (SelectedInstrumentController != null)
            {
                SelectedInstrumentController.TaskCompleted -= SelectedInstrumentControllerTaskCompleted;
                SelectedInstrumentController.ErrorOccurred -= SelectedInstrumentControllerOnErrorOccurred;
                SelectedInstrumentController.ProgressChanged -= ProgressManager.SetProgress;
            }

            SelectedSessions.Clear();

            UpdateMeasurementList();
            Application.Current.MainWindow.Activate();

            myImporting = false;
        }

        /// <summary>
        /// Collects the ids of the selected sessions, ordered by session start, whose completed
        /// measurement is not yet present locally.
        /// </summary>
        private List<MeasurementIdentifier> GetUnimportedMeasurements()
        {
            var list = new List<MeasurementIdentifier>();

            // Ordering by start means the controller receives the ids oldest session first.
            var sortedSessions = SortSessions(SelectedSessions);

            var importedMeasurements = SelectedInstrumentController?.SessionController.Session.Measurements;

            foreach (var session in sortedSessions)
            {
                foreach (var measurementId in session.MeasurementIds)
                {
                    // Matches by measurement id against completed local measurements;
                    // IsSessionImported instead counts by session id.
                    var measurement =
                        importedMeasurements.FirstOrDefault(
                            x => (x.Id == measurementId.MeasurementId) &&
                                 (x.Type == MeasurementType.Completed));

                    if (measurement == null)
                    {
                        list.Add(measurementId);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// OrderBy is stable, so sessions with equal start keep their selection order.
        /// </summary>
        private static IEnumerable<SimpleSession> SortSessions(IEnumerable<SimpleSession> list)
        {
            return list.OrderBy(s => s.StartDate).ToList();
        }

        /// <summary>
        /// Stops event delivery from the connection handler, flags closing for a running walk, and
        /// resets the instrument left prepared for import.
        /// </summary>
        public void Dispose()
        {
            ProgressManager.Close();
            myConnectionsHandler.InstrumentConnected -= ConnectedInstrumentsChanged;
            myConnectionsHandler.InstrumentDisconnected -= ConnectedInstrumentsChanged;
            isClosing = true;
            SelectedInstrumentController?.ResetAfterImport();
            sessionCache.Clear();
        }

        /// <summary>
        /// ActiveDates and CurrentDayMeasurementsSeries must exist before the selection below,
        /// because its setter clears one and the walk clears the other.
        /// </summary>
        public MeasurementBrowserViewModel(IDomain domain, IInstrumentController startUpInstrumentController, bool selectInstrumentControllerEnabled)
        {
            myDomain = domain;
            myConnectionsHandler = domain.ConnectionsHandler;
            myConnectionsHandler.InstrumentConnected += ConnectedInstrumentsChanged;
            myConnectionsHandler.InstrumentDisconnected += ConnectedInstrumentsChanged;

            ConnectedInstrumentControllers = new ObservableCollection<IInstrumentController>(myConnectionsHandler.ConnectedInstruments);

            SetInstrumentList();

            SelectedSessions = new List<SimpleSession>();
            ActiveDates = new ObservableCollection<DateTime>();
            ActiveDates.CollectionChanged += ActiveDatesCollectionChanged;
            CurrentDayMeasurementsSeries = new ObservableCollection<SimpleSession>();

            GetSelectedMeasurementsCommand = new RelayCommand(GetSelectedMeasurementsExecute, GetSelectedMeasurementsCanExecute);
            CancelMeasurementsCommand = new RelayCommand(CancelMeasurementsExecute, CancelMeasurementsCanExecute);
            SelectedMeasurementsChanged = new RelayCommand(SelectionChanged);

            SelectInstrumentControllerEnabled = selectInstrumentControllerEnabled;

            // Goes through the setter so the session is activated, the instrument is prepared for
            // import and the day list is loaded.
            // Because the field is still null, the setter does not take the dialog-closing path
            // even when selection is disabled.
            SelectedInstrumentController = startUpInstrumentController;
        }

        /// <summary>
        /// Each new collection has its own default view, so live sorting has to be set up again
        /// every time.
        /// </summary>
        private void SetInstrumentList()
        {
            ConnectedInstrumentControllesView = CollectionViewSource.GetDefaultView(ConnectedInstrumentControllers) as ICollectionViewLiveShaping;
            ConnectedInstrumentControllesView.LiveSortingProperties.Add("DisplayId");
            ConnectedInstrumentControllesView.IsLiveSorting = true;
            OnPropertyChanged("ConnectedInstrumentControllesView");
        }

        /// <summary>
        /// Replacing the collection also rebuilds the sorted view through the property setter.
        /// </summary>
        private void ConnectedInstrumentsChanged(IInstrumentController instrumentController)
        {
            ActiveDates.Clear();

            ConnectedInstrumentControllers = new ObservableCollection<IInstrumentController>(myConnectionsHandler.ConnectedInstruments);
            if (SelectInstrumentControllerEnabled)
            {
                myDomain.SessionsHandler.CreateSessionsForAllConnectedInstruments();
            }

            // When the selected instrument has no session controller after a connection change,
            // for example because it disconnected, the first connected instrument, or none, is
            // selected instead. Otherwise the calendar of the instrument still selected, cleared
            // above, is rebuilt.
            if (SelectedInstrumentController?.SessionController == null)
            {
                SelectedInstrumentController = myConnectionsHandler.ConnectedInstruments.FirstOrDefault();
            }
            else
            {
                UpdateMeasurementList();
            }
        }
    }
}
