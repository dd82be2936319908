using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Seldanor.View.Domain;
using Seldanor.View.Domain.ExcelConnection;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.GUI.Dialogs;
using Seldanor.View.GUI.OnLine;
using Seldanor.View.GUI.Properties;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.Language;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace Seldanor.View.GUI.ViewModels
{
    /// <summary>
    /// View model of the main window: creates the domain, keeps one view model per session of the
    /// domain, and runs the jobs of the menus and the welcome screen (sessions, files, import from
    /// an instrument, CSV and Excel export, settings, error report, updates).
    /// </summary>
    public sealed class MainWindowViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Version of the session files written: version 2 holds the waveform time origin that
        /// SessionWriter writes. Older files are still read.
        /// </summary>
        private const int fileVersion = 2;

        /// <summary>
        /// PC interface generation of this program, as X2Controller checks base units against it.
        /// </summary>
        private const int pcInterfaceGeneration = 4;

        private const string sessionFileFilter = "SelvoDor View session (*.rsv)|*.rsv|X2 View session (*.x2v)|*.x2v";

        private SessionViewModel selectedSession;
        private ExcelExportFormatSelectionHelper excelExportFormatSelection;
        private bool instrumentListOpened;

        /// <summary>
        /// The file being opened in the background and the session created for it.
        /// </summary>
        private string openingFileName;
        private ISessionController openingSessionController;

        public event Action LeavingWelcomeScreen;
        public event Action EnteringWelcomeScreen;

        public MainWindowViewModel(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            VmSessions = new ObservableCollection<SessionViewModel>();

            Domain = new SelvoDorDomain(dispatcher, Settings.Default, fileVersion);
            Domain.SessionsHandler.ActiveSessionChanged += SessionsHandlerActiveSessionChanged;
            Domain.FileIO.ProgressChanged += ProgressManager.SetProgress;
            Domain.FileIO.TaskCompleted += FileIoTaskCompleted;
            Domain.FileIO.ErrorOccurred += FileIoErrorOccurred;
            Domain.ConnectionsHandler.InstrumentConnected += ConnectionsHandlerConnectedInstrumentsChanged;
            Domain.ConnectionsHandler.InstrumentDisconnected += ConnectionsHandlerConnectedInstrumentsChanged;
            Domain.ConnectionsHandler.TimeNeedsToBeSynchronized += ConnectionsHandlerTimeNeedsToBeSynchronized;
            Domain.ConnectionsHandler.InstrumentFailure += ConnectionsHandlerInstrumentFailure;
            Domain.ConnectionsHandler.ConnectionFailure += (sender, e) => ConnectionsHandlerInstrumentFailure(e);

            if (Application.Current is App app)
            {
                app.OpenRecentFileRequested += AppOpenRecentFileRequested;
            }

            NewSessionCommand = new RelayCommand(param => Domain.SessionsHandler.AddSessionController(string.Empty));
            OpenCommand = new RelayCommand(param => Open());
            ImportFromInstrumentCommand = new RelayCommand(param => ImportFromInstrument());
            SaveCommand = new RelayCommand(param => SaveSession(SelectedSession, false), param => SelectedSession != null);
            SaveAsCommand = new RelayCommand(param => SaveSession(SelectedSession, true), param => SelectedSession != null);
            ExportCsvCommand = new RelayCommand(param => ExportCsv(), param => SelectedSession != null);
            ExportToExcelCommand = new RelayCommand(param => SelectedSession.VmExcel.ExportMeasurements(SelectedSession.SessionController.SelectedMeasurements), param => SelectedSession?.VmMeasurementView.CanExport == true);
            ExportWaveformChartCommand = new RelayCommand(param => SelectedSession.VmExcel.ExportWaveformChart(SelectedSession.SessionController.SelectedMeasurement), param => SelectedSession?.SessionController.SelectedMeasurement?.Waveforms?.Count > 0 && !SelectedSession.VmExcel.SpreadsheetController.Busy);
            UndoExcelExportCommand = new RelayCommand(param => SelectedSession.VmExcel.SpreadsheetController.DeleteLastExportedRow(), param => SelectedSession?.VmExcel.SpreadsheetController.CanUndo == true);
            RedoExcelExportCommand = new RelayCommand(param => SelectedSession.VmExcel.SpreadsheetController.ExportLastDeletedRow(), param => SelectedSession?.VmExcel.SpreadsheetController.CanRedo == true);
            CustomExportFormatCommand = new RelayCommand(param => ShowCustomExportFormat(), param => SelectedSession != null);
            SettingsCommand = new RelayCommand(param => DialogManager.ShowSettingsWindow());
            ErrorReportCommand = new RelayCommand(param => ShowErrorReport());
            ShowUpdatesCommand = new RelayCommand(param => ShowUpdates());
            ExitCommand = new RelayCommand(param => MainWindow.ExitCommand.Execute(null, Application.Current.MainWindow));
            SelectAllCommand = new RelayCommand(param => SelectedSession.SelectAll(), param => SelectedSession != null);
            CrashInDomainCommand = new RelayCommand(param => Domain.CrashInDomain());
            TestLoggingCommand = new RelayCommand(param => Domain.TestLogging());
            OpenLogFileCommand = new RelayCommand(param => Domain.OpenLogFile());

            OnLineUpdater = new OnLineUpdater(ConfigurationManager.AppSettings["onlineUpdateServiceAddress"], this);
            OnLineUpdater.PropertyChanged += OnLineUpdaterPropertyChanged;
        }

        public IDomain Domain { get; }

        public Dispatcher Dispatcher { get; }

        public ObservableCollection<SessionViewModel> VmSessions { get; }

        public OnLineUpdater OnLineUpdater { get; }

        /// <summary>
        /// The session document in front; the domain's active session follows it.
        /// </summary>
        public SessionViewModel SelectedSession
        {
            get => selectedSession;
            set
            {
                if (selectedSession == value)
                {
                    return;
                }

                selectedSession = value;
                if (value != null)
                {
                    Domain.SessionsHandler.ActiveSession = value.SessionController;
                    value.VmInstruments.ReconnectWithSearchIfNeeded();
                }

                ExcelExportFormatSelection = value == null
                                                 ? null
                                                 : new ExcelExportFormatSelectionHelper(value.VmExcel.SpreadsheetController, ShowCustomExportFormat, value.InstrumentController);
                OnPropertyChanged("SelectedSession");
            }
        }

        public ExcelExportFormatSelectionHelper ExcelExportFormatSelection
        {
            get => excelExportFormatSelection;
            private set
            {
                excelExportFormatSelection = value;
                OnPropertyChanged("ExcelExportFormatSelection");
            }
        }

        /// <summary>
        /// While the instrument drop-down is open, the arrow keys belong to it and not to the
        /// measurement list.
        /// </summary>
        public bool InstrumentListOpened
        {
            get => instrumentListOpened;
            set
            {
                instrumentListOpened = value;
                OnPropertyChanged("InstrumentListOpened");
            }
        }

        /// <summary>
        /// A session file dropped on the main window is opened.
        /// </summary>
        public string FileNameDragDrop
        {
            set { OpenFile(value); }
        }

        public ICommand NewSessionCommand { get; }
        public ICommand OpenCommand { get; }
        public ICommand ImportFromInstrumentCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand SaveAsCommand { get; }
        public ICommand ExportCsvCommand { get; }
        public ICommand ExportToExcelCommand { get; }
        public ICommand ExportWaveformChartCommand { get; }
        public ICommand UndoExcelExportCommand { get; }
        public ICommand RedoExcelExportCommand { get; }
        public ICommand CustomExportFormatCommand { get; }
        public ICommand SettingsCommand { get; }
        public ICommand ErrorReportCommand { get; }
        public ICommand ShowUpdatesCommand { get; }
        public ICommand ExitCommand { get; }
        public ICommand SelectAllCommand { get; }
        public ICommand CrashInDomainCommand { get; }
        public ICommand TestLoggingCommand { get; }
        public ICommand OpenLogFileCommand { get; }

        /// <summary>
        /// Opens a file given on the command line or by a second start of the program.
        /// </summary>
        public void OpenExternallyLoadedFile(string fileName)
        {
            OpenFile(fileName);
        }

        /// <summary>
        /// Asks for each session with unsaved changes whether to save it. False when the user
        /// cancels or a save fails, so the caller does not go on (closing, updating).
        /// </summary>
        public bool PerformSaveCheck()
        {
            return VmSessions.ToList().All(PerformSaveCheck);
        }

        private bool PerformSaveCheck(SessionViewModel session)
        {
            if (!session.SessionController.SessionDirty)
            {
                return true;
            }

            SelectedSession = session;
            var result = DialogManager.ShowCustomMessageBox(string.Format("Save the changes to {0}?", session.Title), MessageBoxButtons.YesNoCancel);
            if (result == CustomDialogResult.Cancel)
            {
                return false;
            }

            return result == CustomDialogResult.No || SaveSession(session, false);
        }

        /// <summary>
        /// A session that becomes active gets its document, created here for a new session.
        /// </summary>
        private void SessionsHandlerActiveSessionChanged(ISessionController[] sessionControllers)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() => SessionsHandlerActiveSessionChanged(sessionControllers)));
                return;
            }

            var sessionController = sessionControllers[1];
            if (sessionController == null)
            {
                SelectedSession = null;
                return;
            }

            var session = VmSessions.FirstOrDefault(it => it.SessionController == sessionController);
            if (session == null)
            {
                session = new SessionViewModel(Domain, sessionController);
                session.CloseRequested += CloseSession;
                VmSessions.Add(session);
                if (VmSessions.Count == 1)
                {
                    LeavingWelcomeScreen?.Invoke();
                }
            }

            SelectedSession = session;
        }

        private void CloseSession(SessionViewModel session)
        {
            if (!PerformSaveCheck(session))
            {
                return;
            }

            RemoveSession(session);
        }

        /// <summary>
        /// Disposing the session controller takes it out of the sessions handler and frees its
        /// instrument; another session becomes active.
        /// </summary>
        private void RemoveSession(SessionViewModel session)
        {
            session.CloseRequested -= CloseSession;
            VmSessions.Remove(session);
            session.Dispose();
            session.SessionController.Dispose();
            if (VmSessions.Count == 0)
            {
                EnteringWelcomeScreen?.Invoke();
            }
        }

        private void Open()
        {
            var dialog = new OpenFileDialog { Filter = "Session files (*.rsv;*.x2v)|*.rsv;*.x2v" };
            if (dialog.ShowDialog() == true)
            {
                OpenFile(dialog.FileName);
            }
        }

        private void AppOpenRecentFileRequested(object sender, App.FilePathEventArgs e)
        {
            OpenFile(e.Path);
        }

        /// <summary>
        /// The file is read into a new session in the background; FileIoTaskCompleted or
        /// FileIoErrorOccurred ends it.
        /// </summary>
        private void OpenFile(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || Domain.FileIO.Busy)
            {
                return;
            }

            openingFileName = fileName;
            openingSessionController = Domain.SessionsHandler.AddSessionController(string.Empty);
            ProgressManager.Show(Application.Current.MainWindow, Strings.ProgressManager_LoadingMeasurements, true, false);
            Domain.FileIO.ImportSession(fileName, openingSessionController);
        }

        private void FileIoTaskCompleted()
        {
            if (openingFileName == null)
            {
                return;
            }

            ProgressManager.Close();
            RecentFileOpened(openingFileName);
            openingFileName = null;
            openingSessionController = null;
        }

        /// <summary>
        /// Reports a file that cannot be read, which leaves no empty session behind, or a CSV file
        /// that cannot be written.
        /// </summary>
        private void FileIoErrorOccurred(Exception exception, string message)
        {
            ProgressManager.Close();
            if (openingFileName != null)
            {
                var session = VmSessions.FirstOrDefault(it => it.SessionController == openingSessionController);
                if (session != null)
                {
                    RemoveSession(session);
                }

                openingFileName = null;
                openingSessionController = null;
            }

            DialogManager.ShowCustomMessageBox(exception?.Message ?? message, Strings.Error_Title, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Writes the session to its file, or to a file the user chooses when it has none or for
        /// Save as. False when the user cancels or the writing fails.
        /// </summary>
        private bool SaveSession(SessionViewModel session, bool saveAs)
        {
            var fileName = session.SessionController.FileName;
            if (saveAs || string.IsNullOrEmpty(fileName))
            {
                var dialog = new SaveFileDialog
                {
                    Filter = sessionFileFilter,
                    DefaultExt = ".rsv",
                    AddExtension = true,
                    FileName = Path.GetFileName(fileName ?? string.Empty)
                };
                if (dialog.ShowDialog() != true)
                {
                    return false;
                }

                fileName = dialog.FileName;
            }

            if (!Domain.FileIO.ExportSession(fileName, session.SessionController, fileVersion, false))
            {
                DialogManager.ShowCustomMessageBox(Domain.FileIO.LastException?.Message, Strings.Error_Title, MessageBoxButtons.OK);
                return false;
            }

            RecentFileOpened(fileName);
            return true;
        }

        private static void RecentFileOpened(string fileName)
        {
            (Application.Current as App)?.RecentFileOpened(fileName);
        }

        private void ExportCsv()
        {
            var dialog = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", DefaultExt = ".csv", AddExtension = true };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // A failure is reported through FileIoErrorOccurred.
            Domain.FileIO.ExportCsvSession(dialog.FileName, SelectedSession.SessionController);
        }

        /// <summary>
        /// Every connected instrument gets a session, so the measurements the browser imports from
        /// it have a session to go to.
        /// </summary>
        private void ImportFromInstrument()
        {
            Domain.SessionsHandler.CreateSessionsForAllConnectedInstruments();
            DialogManager.ShowMeasurementBrowser(true);
        }

        /// <summary>
        /// Opens the custom export format dialog with the columns stored last; OK stores the new
        /// columns and makes Custom the export format of the selected session.
        /// </summary>
        private void ShowCustomExportFormat()
        {
            var columnKeys = Settings.Default.ColumnsToExport.Split(';').ToList();
            var columnLabels = Settings.Default.ColumnsToExportLabels.Split(';').ToList();
            var dynamicAvailable = CustomExportItemHelpers.CreateCustomExportDynamicItems(
                SelectedSession.InstrumentController?.ParameterKeyNames,
                SelectedSession.SessionController.Session,
                columnKeys,
                columnLabels);

            using (var customExportFormatViewModel = new CustomExportFormatViewModel(new ObservableCollection<CustomExportItem>(dynamicAvailable)))
            {
                AddStoredColumns(customExportFormatViewModel, columnKeys, columnLabels);
                customExportFormatViewModel.UnitsExcelExport = (UnitsExcelExport)Settings.Default.UnitsExcelExport;

                var window = new CustomExportFormatWindow(customExportFormatViewModel, Application.Current.MainWindow);
                if (window.ShowDialog() == true)
                {
                    ExcelExportFormatSelectionHelper.ApplyCustomExportFormat(SelectedSession.VmExcel.SpreadsheetController);
                }
            }

            ExcelExportFormatSelection?.NotifyAll();
        }

        /// <summary>
        /// Fills the columns to export as stored, with their stored labels; a dynamic column in
        /// the list is hidden in its available list.
        /// </summary>
        private static void AddStoredColumns(CustomExportFormatViewModel customExportFormatViewModel, List<string> columnKeys, List<string> columnLabels)
        {
            for (var i = 0; i < columnKeys.Count; i++)
            {
                var available = customExportFormatViewModel.StaticAvailable.FirstOrDefault(it => it.Key == columnKeys[i])
                                ?? customExportFormatViewModel.DynamicAvailable.FirstOrDefault(it => it.Key == columnKeys[i]);
                if (available == null)
                {
                    continue;
                }

                var column = (CustomExportItemViewModel)available.Clone();
                if (i < columnLabels.Count)
                {
                    column.Label = columnLabels[i];
                }

                customExportFormatViewModel.ColumnsToExport.Add(column);
                if (!available.IsStatic)
                {
                    available.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// The logs of every connected instrument are put next to the program's log in the user
        /// storage folder, where the error report attaches them from.
        /// </summary>
        private void ShowErrorReport()
        {
            var userStoragePath = AssemblyInfoRetriever.GetUserStoragePath();
            foreach (var instrumentController in Domain.ConnectionsHandler.ConnectedInstruments.ToList())
            {
                try
                {
                    var logs = instrumentController.GetInstrumentLogsAsZip();
                    if (logs == null)
                    {
                        continue;
                    }

                    var fileName = string.Concat(instrumentController.DisplayId.Split(Path.GetInvalidFileNameChars())) + ".zip";
                    File.WriteAllBytes(Path.Combine(userStoragePath, fileName), logs);
                }
                catch (Exception exception)
                {
                    RsVLogger.Log(exception.Message, exception);
                }
            }

            DialogManager.ShowErrorReportWindow();
        }

        private void ShowUpdates()
        {
            foreach (var update in OnLineUpdater.AvailableUpdates.ToList())
            {
                DialogManager.ShowUpdateNotificationWindow(update);
            }
        }

        /// <summary>
        /// Once the update service answers, it is asked for updates of this program and of the
        /// connected instruments. It empties its list itself when it cannot be reached.
        /// </summary>
        private void OnLineUpdaterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Alive" || !OnLineUpdater.Alive)
            {
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                CheckForUpdates(() => OnLineUpdater.AddSelvoDorViewUpdate(pcInterfaceGeneration, Assembly.GetExecutingAssembly().GetName().Version.ToString()));
                AddInstrumentUpdates();
            }));
        }

        /// <summary>
        /// An instrument whose clock is off is set to the PC's time.
        /// </summary>
        private static void ConnectionsHandlerTimeNeedsToBeSynchronized(IInstrumentController instrumentController)
        {
            try
            {
                instrumentController.SetDateTime(DateTime.Now);
            }
            catch (Exception exception)
            {
                RsVLogger.Log(exception.Message, exception);
            }
        }

        /// <summary>
        /// A connection that fails or is lost goes to the error list, under the session of that
        /// instrument (else the selected one); a lost connection offers Reconnect there.
        /// </summary>
        private void ConnectionsHandlerInstrumentFailure(InstrumentFailureArgs e)
        {
            // Queued, so the instrument drop-downs handle the event before the error list blocks;
            // a connection failure also comes from the connecting thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var session = VmSessions.FirstOrDefault(it => it.SessionController.InstrumentNameForReconnect == e.InstrumentName) ?? SelectedSession;
                // A background exception is shown as a lost connection, and the ConnectionLost
                // that follows it is not listed again under the same instrument.
                var lost = e.Failure == Failure.ConnectionLost || e.Failure == Failure.BackgroundException;
                DialogManager.ShowRsViewError(e.InstrumentName ?? e.ConnectionAddress ?? string.Empty, FailureStrings.GetString(e.Failure), session, lost);
            }));
        }

        private void ConnectionsHandlerConnectedInstrumentsChanged(IInstrumentController instrumentController)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!OnLineUpdater.Alive)
                {
                    return;
                }

                OnLineUpdater.ClearInstrumentUpdates();
                AddInstrumentUpdates();
            }));
        }

        private void AddInstrumentUpdates()
        {
            foreach (var instrumentController in Domain.ConnectionsHandler.ConnectedInstruments.Where(it => it.CanUpdateFirmware).ToList())
            {
                CheckForUpdates(() => OnLineUpdater.AddInstrumentUpdate(instrumentController));
            }
        }

        private static void CheckForUpdates(Action check)
        {
            try
            {
                check();
            }
            catch (Exception exception) when (exception is CommunicationException || exception is TimeoutException)
            {
                RsVLogger.Log(exception.Message, exception);
            }
        }

        public void Dispose()
        {
            OnLineUpdater.PropertyChanged -= OnLineUpdaterPropertyChanged;
            if (Application.Current is App app)
            {
                app.OpenRecentFileRequested -= AppOpenRecentFileRequested;
            }

            foreach (var session in VmSessions)
            {
                session.Dispose();
            }

            Domain.Dispose();
        }
    }
}
