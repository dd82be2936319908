/*
 * Holds one measurement session for the UI: it wraps a Session, tracks which measurement is
 * selected, which panel layout fits its detector, and whether unsaved changes exist. Measurements
 * arrive through AddMeasurement or bulk inserts, and calls from other threads are marshalled onto
 * the dispatcher before they touch the observable collection. A collection handler subscribes to
 * each added measurement's PropertyChanged and unsubscribes removed ones, so later edits and
 * removals of completed measurements set SessionDirty. The instrument controller is linked both
 * ways and is swapped through the domain's sessions handler. Dispose unhooks these handlers,
 * disposes the spreadsheet controller and leaves the session with an empty measurement list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using Seldanor.View.Domain.ExcelConnection;
using Seldanor.View.Domain.InstrumentCommunication;

namespace Seldanor.View.Domain.Session
{
    public sealed class SessionController : ISessionController, INotifyPropertyChanged, IDisposable
    {
        private bool mySessionDirty;
        private readonly Dispatcher myDispatcher;
        private PanelLayout myCurrentPanelLayout;
        /// <summary>
        /// Current file format version; StartNewSession marks a loaded session dirty when its
        /// PreviousFileVersion is lower than this.
        /// </summary>
        private readonly int myFileVersion;
        private readonly IDomain mySelvoDorDomain;
        private IInstrumentController myInstrumentController;
        private string myFileName;
        /// <summary>
        /// While true, the data grid is hidden and loaded measurements are first handed out as
        /// SetupColumns.
        /// </summary>
        private bool myBulkMode;
        private Visibility myDataGridVisibility;
        private ObservableCollection<IMeasurement> mySetupColumns;
        public event Action SessionDirtyChanged;
        public event Action<IMeasurement> MeasurementReceivedFromInstrument;
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<IMeasurement> FirstMeasurementAdded;
        public event Action InstrumentMovedAway;
        public event Action<IMeasurement> IncompleteMeasurementRemovedAtDisconnect;

        /// <summary>
        /// Only raises InstrumentMovedAway; no state of this controller changes.
        /// </summary>
        public void MoveAwayInstrument()
        {
            InstrumentMovedAway?.Invoke();
        }
        /// <summary>
        /// Starts as an empty list so bindings never see null, and the setter ignores null.
        /// </summary>
        private IList<Metadata> mySelectedMeasurementData = new List<Metadata>();
        private IMeasurement mySelectedMeasurement;
        private string mySelectedMeasurementComment = string.Empty;

        /// <summary>
        /// Shared by the internal constructor. It creates the Session and hooks its measurement
        /// collection, so every measurement added later is tracked for dirty state.
        /// </summary>
        private SessionController(int fileVersion)
        {
            myFileVersion = fileVersion;
            SelectedMeasurements = new ObservableCollection<IMeasurement>();
            FileName = string.Empty;
            // The field is already false, so this raises no SessionDirtyChanged.
            SessionDirty = false;
            Session = new Session();
            IsListeningToBaseUnitMeasurements = true;
            Session.Measurements.CollectionChanged += MeasurementsOnCollectionChanged;
        }

        internal SessionController(Guid sessionId, int sessionNr, IDomain selvoDorDomain, IInstrumentController instrumentController, Dispatcher dispatcher, int fileVersion)
            : this(fileVersion)
        {
            Id = sessionId.ToString();
            SessionNr = sessionNr;
            mySelvoDorDomain = selvoDorDomain;
            // Goes through the setter, so the controller gets a back-reference to this session and
            // its DisplayId is remembered for reconnecting.
            InstrumentController = instrumentController;
            myDispatcher = dispatcher;
            // Created after the fields above are set, because it receives this instance and the
            // domain.
            SpreadsheetController = new SpreadsheetController(this, selvoDorDomain);
        }

        public string InstrumentNameForReconnect { get; set; }
        public int SessionNr { get; }

        public ISpreadsheetController SpreadsheetController { get; }

        public IInstrumentController InstrumentController
        {
            get => myInstrumentController;
            // Keeps the two-way link consistent: the old controller loses its back-reference
            // before the new one gets it. A non-null value records its serial number in the
            // session (null if it has no identity) and turns bulk mode off. A null value first
            // drops measurements that are still fetching waveforms and raises
            // IncompleteMeasurementRemovedAtDisconnect for each.
            private set
            {
                if (myInstrumentController == value)
                {
                    return;
                }

                if (myInstrumentController != null)
                {
                    myInstrumentController.SessionController = null;
                }
                if (value != null)
                {
                    value.SessionController = this;
                }

                if (value != null)
                {
                    Session.LastConnectedInstrumentSerialNumber = value.InstrumentIdentity?.SerialNumber;
                }
                if (value == null)
                {
                    RemoveLoadingMeasurements();
                }

                myInstrumentController = value;
                if (myInstrumentController != null)
                {
                    BulkMode = false;
                    InstrumentNameForReconnect = myInstrumentController.DisplayId;
                }
                OnPropertyChange("InstrumentController");
            }
        }

        public ObservableCollection<IMeasurement> SetupColumns
        {
            get => mySetupColumns;
            set
            {
                if (mySetupColumns == value)
                {
                    return;
                }
                mySetupColumns = value;
                OnPropertyChange("SetupColumns");
            }
        }

        public bool BulkMode
        {
            get => myBulkMode;
            set
            {
                if (myBulkMode == value)
                {
                    return;
                }
                myBulkMode = value;
                // Bulk mode and the grid exclude each other. For example, turning bulk mode off on
                // connect makes the grid Visible again.
                DataGridVisibility = myBulkMode ? Visibility.Hidden : Visibility.Visible;
                OnPropertyChange("BulkMode");
            }
        }

        public Visibility DataGridVisibility
        {
            get => myDataGridVisibility;
            set
            {
                if (myDataGridVisibility == value)
                {
                    return;
                }
                myDataGridVisibility = value;
                OnPropertyChange("DataGridVisibility");
            }
        }

        public Session Session { get; private set; }
        public string Id { get; }

        public string FileName
        {
            get => myFileName;
            // Raises PropertyChanged on every set, even when the name is unchanged.
            set
            {
                myFileName = value;
                OnPropertyChange("FileName");
            }
        }

        /// <summary>
        /// When false, AddMeasurement drops live measurements but still accepts non-live ones.
        /// </summary>
        public bool IsListeningToBaseUnitMeasurements { get; set; }

        public bool ColumnLoaded { get; set; }

        /// <summary>
        /// True only when at least one measurement exists and the last one is Completed; a null or
        /// empty collection gives false.
        /// </summary>
        public bool IsLastMeasurementComplete => Session?.Measurements != null && Session.Measurements.Count != 0 && Session.Measurements.Last().Type == MeasurementType.Completed;

        public PanelLayout CurrentPanelLayout
        {
            get => myCurrentPanelLayout;
            private set
            {
                myCurrentPanelLayout = value;
                OnPropertyChange("CurrentPanelLayout");
            }
        }

        public bool SessionDirty
        {
            get => mySessionDirty;
            // Raises SessionDirtyChanged only when the value actually flips, so marking the
            // session dirty repeatedly costs one event.
            set
            {
                if (mySessionDirty == value)
                {
                    return;
                }
                mySessionDirty = value;
                SessionDirtyChanged?.Invoke();
            }
        }

        /// <summary>
        /// Returns the detector image that the session stores under the given key.
        /// </summary>
        public Image this[string detectorKey] => Session.GetDetectorImage(detectorKey);

        public string SelectedMeasurementComment
        {
            get => mySelectedMeasurementComment;
            // Ignored while nothing is selected. Null is compared as an empty string, so assigning
            // null when the cached comment is already empty does nothing. Otherwise the value is
            // written to the selected measurement and cached.
            set
            {
                if (mySelectedMeasurement == null)
                {
                    return;
                }

                var safeValue = value ?? string.Empty;
                if (mySelectedMeasurementComment == safeValue)
                {
                    return;
                }

                mySelectedMeasurement.Comment = value;
                mySelectedMeasurementComment = value;
                OnPropertyChange("SelectedMeasurementComment");
            }
        }

        public IList<Metadata> SelectedMeasurementData
        {
            get => mySelectedMeasurementData;
            // Null is ignored, and a list equal element by element to the current one is not
            // stored. This avoids a PropertyChanged when another measurement with the same
            // metadata is selected.
            private set
            {
                if (value == null)
                {
                    return;
                }
                if (EqualMetadataList(value, mySelectedMeasurementData))
                {
                    return;
                }
                mySelectedMeasurementData = value;
                OnPropertyChange("SelectedMeasurementData");
            }
        }

        public IMeasurement SelectedMeasurement
        {
            get => mySelectedMeasurement;
            set => SetSelectedMeasurement(value);
        }

        public ObservableCollection<IMeasurement> SelectedMeasurements { get; private set; }

        /// <summary>
        /// Order matters: metadata and panel layout are updated first, then focus moves from the
        /// old measurement to the new one, and the comment cache is refreshed. Selecting null
        /// clears focus but keeps the previous metadata, layout and cached comment, and both
        /// notifications are still raised.
        /// </summary>
        private void SetSelectedMeasurement(IMeasurement value)
        {
            if (value != null)
            {
                SelectedMeasurementData = value.Metadata.Data;
            }

            SetPanelLayoutByDetector(value);

            if (mySelectedMeasurement != null)
            {
                mySelectedMeasurement.IsFocused = false;
            }
            mySelectedMeasurement = value;
            if (mySelectedMeasurement != null)
            {
                mySelectedMeasurement.IsFocused = true;
            }

            if (value != null)
            {
                mySelectedMeasurement.Comment = value.Comment;
                mySelectedMeasurementComment = value.Comment;
            }

            OnPropertyChange("SelectedMeasurementComment");
            OnPropertyChange("SelectedMeasurement");
        }

        /// <summary>
        /// Takes the first layout whose DetectorKey equals the measurement's. If none matches,
        /// CurrentPanelLayout keeps its previous value.
        /// </summary>
        private void SetPanelLayoutByDetector(IMeasurement measurement)
        {
            if (measurement == null)
            {
                return;
            }

            foreach (var panelLayout in Session.PanelLayouts)
            {
                if (!panelLayout.DetectorKey.Equals(measurement.DetectorKey))
                {
                    continue;
                }
                CurrentPanelLayout = panelLayout;
                return;
            }
        }

        /// <summary>
        /// The guards run in order. Live measurements are dropped while not listening, and every
        /// measurement is dropped unless the controller reports Connected. Calls from other threads
        /// are posted asynchronously to the dispatcher, which then runs the guards again. Templates
        /// are never stored.
        /// </summary>
        public void AddMeasurement(IMeasurement measurement, bool liveMeasurement)
        {
            if (liveMeasurement && !IsListeningToBaseUnitMeasurements)
            {
                return;
            }

            if (InstrumentController?.InstrumentStatus?.InstrumentState != InstrumentStates.Connected)
            {
                return;
            }

            if (myDispatcher != null && !myDispatcher.CheckAccess())
            {
                myDispatcher.BeginInvoke(
                    new Action(() => { AddMeasurement(measurement, liveMeasurement); }));
                return;
            }

            if (measurement.Type.Equals(MeasurementType.Template))
            {
                return;
            }

            // Captured before adding, because afterwards the last element is the new measurement
            // itself.
            var currentlastMeasurementIsComplete = IsLastMeasurementComplete;

            Session.AddMeasurement(measurement);

            // The selection follows the new measurement when nothing is selected, when it was
            // loaded rather than received live, when the previous last one was complete, or when
            // this one is complete. For example, a live partial measurement that follows an
            // incomplete one leaves an existing selection alone.
            if (SelectedMeasurement == null || !liveMeasurement || currentlastMeasurementIsComplete || measurement.Type == MeasurementType.Completed)
            {
                SelectedMeasurement = measurement;
            }
            // Fires when the session holds exactly one measurement after the add.
            if (Session.Measurements.Count == 1)
            {
                FirstMeasurementAdded?.Invoke(measurement);
            }
            // Only completed measurements make the session dirty on arrival; later edits are
            // caught by the property handler.
            if (measurement.Type.Equals(MeasurementType.Completed))
            {
                SessionDirty = true;
            }
            // Only live measurements are forwarded to MeasurementReceivedFromInstrument.
            if (!liveMeasurement)
            {
                return;
            }
            MeasurementReceivedFromInstrument?.Invoke(measurement);
        }

        public void AddPanelLayout(PanelLayout panel)
        {
            Session.PanelLayouts.Add(panel);
        }

        internal void AddIcon(byte[] icon, string detectorKey)
        {
            Session.AddDetectorIcon(new Detector { Key = detectorKey, Icon = icon });
        }

        /// <summary>
        /// Removes only the final element, and only when it is not Completed.
        /// IsLastMeasurementComplete is also false for an empty list, so the count is checked as
        /// well.
        /// </summary>
        public void RemoveLastIncompleteMeasurement()
        {
            if (IsLastMeasurementComplete)
            {
                return;
            }
            var numberOfMeasurements = Session.Measurements.Count;
            if (numberOfMeasurements == 0)
            {
                return;
            }

            var lastMeasurementIndex = numberOfMeasurements - 1;
            Session.Measurements.RemoveAt(lastMeasurementIndex);
        }

        public void RemoveLoadingMeasurements()
        {
            // ToList takes a snapshot of the matches, so removing them does not modify the
            // sequence being enumerated.
            foreach (var incompleteMeasurement in Session.Measurements.Where(x => x.IsFetchingWaveform).ToList())
            {
                Session.Measurements.Remove(incompleteMeasurement);
                IncompleteMeasurementRemovedAtDisconnect?.Invoke(incompleteMeasurement);
            }
        }

        public void SessionSavedAs(string filename)
        {
            // A null or empty name is ignored and leaves the dirty flag set.
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }
            FileName = filename;
            SessionDirty = false;
        }

        /// <summary>
        /// After linking the controller, its panel layouts are appended to the layouts the session
        /// already has. A null controller only unlinks.
        /// </summary>
        public void AssignInstrumentControllerFromSessionsHandler(IInstrumentController instrumentController)
        {
            InstrumentController = instrumentController;
            if (instrumentController == null)
            {
                return;
            }
            foreach (var panelsLayout in instrumentController.GetPanelLayouts())
            {
                AddPanelLayout(panelsLayout);
            }
        }

        public void InvalidateInstrumentController()
        {
            // Asks the sessions handler to assign null to this session instead of clearing the
            // property directly.
            mySelvoDorDomain.SessionsHandler.AssignInstrumentControllerToSession(this, null);
        }

        public void ConnectInstrument(string name, ConnectionType connectionType)
        {
            // No-op when already linked to the same display id over the same connection type.
            // Otherwise the sessions handler is asked to wait for that connection on behalf of
            // this session.
            if (InstrumentController != null && InstrumentController.DisplayId == name && InstrumentController.InstrumentStatus.ConnectionType == connectionType)
            {
                return;
            }
            mySelvoDorDomain.SessionsHandler.WaitForConnection(name, connectionType, this);
        }

        /// <summary>
        /// Resets the session in place: data cleared, state clean, no panel layout, empty
        /// selection. The domain-wide export settings go back to units in columns, with
        /// ColumnsToExportKeys set to null.
        /// </summary>
        public void StartNewSession(string filename)
        {
            Session.Clear();
            FileName = filename;
            SessionDirty = false;
            CurrentPanelLayout = null;
            ResetMeasurementInformation();
            mySelvoDorDomain.SpreadsheetController.UnitsExcelExport = UnitsExcelExport.UnitsInColumns;
            mySelvoDorDomain.SpreadsheetController.ColumnsToExportKeys = null;
        }

        /// <summary>
        /// SelectedMeasurementComment is a no-op while nothing is selected, and
        /// SelectedMeasurementData skips an equal empty list, so both notifications are raised
        /// explicitly afterwards.
        /// </summary>
        private void ResetMeasurementInformation()
        {
            SelectedMeasurements.Clear();
            SelectedMeasurementData = new List<Metadata>();
            SelectedMeasurementComment = string.Empty;
            OnPropertyChange("SelectedMeasurementData");
            OnPropertyChange("SelectedMeasurementComment");
        }

        /// <summary>
        /// Uses synchronous Invoke, so the session has been reset by the time the call returns.
        /// Only layouts and icons are copied from the loaded session; its ReadMeasurements are
        /// consumed by AddSessionMeasurementsWithProgress. A session saved with an older file
        /// version is flagged dirty at once.
        /// </summary>
        public void StartNewSession(Session session, string filename)
        {
            if (myDispatcher != null && !myDispatcher.CheckAccess())
            {
                myDispatcher.Invoke(
                    new Action(() => { StartNewSession(session, filename); }));
                return;
            }
            StartNewSession(filename);

            if (session.PreviousFileVersion < myFileVersion)
            {
                SessionDirty = true;
            }
            foreach (var panel in session.PanelLayouts)
            {
                Session.PanelLayouts.Add(panel);
            }
            foreach (var kvp in session.DetectorIcons)
            {
                Session.AddDetectorIcon(kvp.Value);
            }
        }

        /// <summary>
        /// Runs on the calling thread, for example a BackgroundWorker's. In bulk mode it posts the
        /// column setup to the dispatcher and polls every 100 ms, blocking until ColumnLoaded is
        /// set to true elsewhere. Measurements are then inserted in order and ReadMeasurements is
        /// emptied.
        /// </summary>
        public void AddSessionMeasurementsWithProgress(Session session, BackgroundWorker backgroundWorker)
        {
            if (BulkMode)
            {
                ColumnLoaded = false;
                CreateColumns(session.ReadMeasurements.ToList());
                while (!ColumnLoaded)
                {
                    Thread.Sleep(100);
                }
            }

            // Progress jumps straight to 100; no intermediate values are reported.
            backgroundWorker?.ReportProgress(100);

            // Sorted by time, with Number as the tie-breaker: two measurements with the same
            // DateTime and numbers 7 and 3 are inserted as 3, then 7.
            var allMeasurements = session.ReadMeasurements.OrderBy(it => it.DateTime).ThenBy(it => it.Number).ToList();
            InsertAllMeasurements(allMeasurements);

            session.ReadMeasurements.Clear();
        }


        /// <summary>
        /// Asynchronous from other threads. The new SetupColumns collection is a copy of the given
        /// list.
        /// </summary>
        public void CreateColumns(List<IMeasurement> measurements)
        {
            if (myDispatcher != null && !myDispatcher.CheckAccess())
            {
                myDispatcher.BeginInvoke(
                    new Action(() => { CreateColumns(measurements); }));
                return;
            }
            SetupColumns = new ObservableCollection<IMeasurement>(measurements);
        }

        public void ForgetLastConnectedInstrument()
        {
            Session.LastConnectedInstrumentSerialNumber = null;
        }

        /// <summary>
        /// Synchronous dispatch. FirstMeasurementAdded fires when the count reaches 1, that is only
        /// if the session was empty before. Unlike AddMeasurement, there is no connection check, no
        /// selection change and no dirty marking on add.
        /// </summary>
        public void InsertAllMeasurements(List<IMeasurement> measurements)
        {
            if (myDispatcher != null && !myDispatcher.CheckAccess())
            {
                myDispatcher.Invoke(new Action(()=> { InsertAllMeasurements(measurements); }));
                return;
            }

            for (var i = 0; i < measurements.Count; i++)
            {
                var measurement = measurements[i];
                Session.Measurements.Add(measurement);
                if (Session.Measurements.Count == 1)
                {
                    FirstMeasurementAdded?.Invoke(measurement);
                }
            }
        }

        /// <summary>
        /// Removing and reinserting at the same index raises Remove and Add notifications, so bound
        /// views refresh the item. Removing a completed measurement also marks the session dirty
        /// through the collection handler. If the item was selected, selecting it again refreshes
        /// layout, metadata and comment.
        /// </summary>
        public void UpdateMeasurement(IMeasurement measurement)
        {
            if (myDispatcher != null && !myDispatcher.CheckAccess())
            {
                myDispatcher.Invoke(new Action(()=> { UpdateMeasurement(measurement); }));
                return;
            }

            var oldSelected = SelectedMeasurement;
            var index = Session.Measurements.IndexOf(measurement);
            if (index < 0)
            {
                return;
            }
            Session.Measurements.RemoveAt(index);
            Session.Measurements.Insert(index, measurement);

            if (oldSelected == measurement)
            {
                SetSelectedMeasurement(measurement);
            }
        }

        /// <summary>
        /// Posted asynchronously from other threads; does nothing when there are no measurements.
        /// </summary>
        public void SelectLastMeasurement()
        {
            if (myDispatcher != null && !myDispatcher.CheckAccess())
            {
                myDispatcher.BeginInvoke(new Action(SelectLastMeasurement));
                return;
            }
            if (Session.Measurements.Any())
            {
                SelectedMeasurement = Session.Measurements.Last();
            }
        }

        public void ClearMeasurements()
        {
            if (myDispatcher != null && !myDispatcher.CheckAccess())
            {
                myDispatcher.Invoke(new Action(ClearMeasurements));
                return;
            }
            Session.Measurements.Clear();
        }

        public InstrumentType InstrumentType => InstrumentTypeHandler.GetSessionInstrumentType(this);

        /// <summary>
        /// Marks the session dirty only for a Remove action that took out at least one completed
        /// measurement. Clear raises a Reset without OldItems, so clearing neither unsubscribes the
        /// measurements nor marks the session dirty.
        /// </summary>
        private void MeasurementsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.NewItems != null)
            {
                foreach (IMeasurement newItem in args.NewItems)
                {
                    newItem.PropertyChanged += MeasurementPropertyChanged;
                }
            }
            if (args.OldItems != null)
            {
                foreach (IMeasurement item in args.OldItems)
                {
                    item.PropertyChanged -= MeasurementPropertyChanged;
                }
            }
            if (args.Action != NotifyCollectionChangedAction.Remove)
            {
                return;
            }
            if (!IsRemovedMeasurementCompleted(args.OldItems))
            {
                return;
            }
            SessionDirty = true;
        }

        /// <summary>
        /// Any property change except IsFocused marks the session dirty. Comment and HasComment
        /// count only for completed measurements. If the sender is not a BaseMeasurement, the cast
        /// throws, the exception is swallowed and the change counts as dirty.
        /// </summary>
        private void MeasurementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFocused")
            {
                return;
            }
            try
            {
                if (((BaseMeasurement)sender).Type != MeasurementType.Completed && e.PropertyName == "Comment")
                {
                    return;
                }
                if (((BaseMeasurement)sender).Type != MeasurementType.Completed && e.PropertyName == "HasComment")
                {
                    return;
                }
            }
            catch (Exception)
            {
            }
            SessionDirty = true;
        }

        /// <summary>
        /// The replacement is chosen before removal, while indices still refer to the current list.
        /// When every measurement is selected, none is chosen, and the first remaining measurement,
        /// if any, is selected.
        /// </summary>
        public void DeleteSelectedMeasurements()
        {
            IMeasurement measurementToSelect = null;
            var numberOfSelectedMeasurements = SelectedMeasurements.Count;
            var numberOfMeasurements = Session.Measurements.Count;

            if (numberOfSelectedMeasurements < numberOfMeasurements)
            {
                measurementToSelect = GetNextSelectableMeaurement();
            }
            Session.RemoveMeasurements(SelectedMeasurements.ToList());
            SelectAnotherMeasurement(measurementToSelect);
        }

        /// <summary>
        /// Anchors on the last selected measurement and prefers its successor, else its
        /// predecessor. Example with 5 measurements: an anchor at index 4 returns index 3, and an
        /// anchor at index 1 returns index 2.
        /// </summary>
        private IMeasurement GetNextSelectableMeaurement()
        {
            var numberOfMeasurements = Session.Measurements.Count;

            var currentSelected = SelectedMeasurements.Last();
            var currentIndex = Session.Measurements.IndexOf(currentSelected);

            if (currentIndex < numberOfMeasurements - 1)
            {
                return Session.Measurements[++currentIndex];
            }

            if (currentIndex > 0)
            {
                return Session.Measurements[--currentIndex];
            }
            return null;
        }

        /// <summary>
        /// Falls back to the first measurement when the candidate is null or no longer in the
        /// session. Leaves the selection untouched when the session is empty.
        /// </summary>
        public void SelectAnotherMeasurement(IMeasurement measurement)
        {
            if (myDispatcher != null && !myDispatcher.CheckAccess())
            {
                myDispatcher.BeginInvoke(
                    new Action(() => { SelectAnotherMeasurement(measurement); }));
                return;
            }
            if (IsValidMeasurement(measurement))
            {
                SelectedMeasurement = measurement;
                return;
            }
            if (!Session.Measurements.Any())
            {
                return;
            }
            SelectedMeasurement = Session.Measurements.First();
        }

        private bool IsValidMeasurement(IMeasurement m)
        {
            return m != null && Session.Measurements.Contains(m);
        }

        /// <summary>
        /// Any exception, such as a null list or an item that is not a measurement, yields false.
        /// </summary>
        private static bool IsRemovedMeasurementCompleted(IList removedItems)
        {
            try
            {
                foreach (IMeasurement measurement in removedItems)
                {
                    if (measurement.Type == MeasurementType.Completed)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Null on either side counts as different. Otherwise the lists must match in length and,
        /// in order, element by element under Equals.
        /// </summary>
        private static bool EqualMetadataList(IList<Metadata> l1, IList<Metadata> l2)
        {
            if (l1 == null || l2 == null)
            {
                return false;
            }
            if (l1.Count != l2.Count)
            {
                return false;
            }
            for (var i = 0; i < l1.Count; i++)
            {
                if (!l1[i].Equals(l2[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private void OnPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool myDisposedValue;
        
        /// <summary>
        /// Guarded by myDisposedValue, so a second call does nothing. Handlers are removed before
        /// the data is dropped, so the measurements no longer reference this controller through
        /// their events. The instrument controller is released through the sessions handler.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!myDisposedValue)
            {
                if (disposing)
                {
                    if (Session != null)
                    {
                        Session.Measurements.CollectionChanged -= MeasurementsOnCollectionChanged;
                        if (Session.Measurements != null)
                        {
                            foreach (var measurement in Session.Measurements)
                            {
                                measurement.PropertyChanged -= MeasurementPropertyChanged;
                            }
                        }
                    }
                    mySelvoDorDomain.SessionsHandler.InvalidateInstrumentControllerForSession(this);
                    SpreadsheetController.Dispose();
                    Session.RemoveWaveFormData();
                    Session.Measurements = new ObservableCollection<IMeasurement>();
                }

                myDisposedValue = true;
            }
        }

        /// <summary>
        /// Always passes true; this class defines no finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
