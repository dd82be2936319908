/*
 * Links instrument measurements to a running Excel instance. The constructor records the
 * dispatcher of the creating thread, wraps Excel in a SpreadsheetWrapper and builds a
 * SpreadsheetModel that holds the workbook and worksheet lists and the current selection. Excel
 * events are re-queued onto that dispatcher before the model is updated and PropertyChanged is
 * raised. Each export goes through an IExcelExportLogic that UpdateExportLogic rebuilds from the
 * current format, column keys and units: SetExportData has to run before Export, and after each
 * export SelectedCell moves down by the number of rows added. Manual exports are handed to the
 * inherited DoWork, while live exports run inline under a static lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;
using OfficeApplication.MSExcel;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.Language;
using Seldanor.View.Utils;

namespace Seldanor.View.Domain.ExcelConnection
{
    public sealed partial class SpreadsheetController : ThreadHandler, ISpreadsheetController, INotifyPropertyChanged
    {
        /// <summary>
        /// Built over the same wrapper as mySpreadsheetWrapper, so it lists and selects from
        /// whatever Excel state the wrapper last read.
        /// </summary>
        private SpreadsheetModel mySpreadsheetModel;
        private readonly SpreadsheetWrapper mySpreadsheetWrapper;
        private readonly ISessionController mySessionController;

        /// <summary>
        /// Read only by OnLiveMeasurementReceived, which uses it to skip a measurement whose
        /// DateTime matches a progressed measurement that was already exported.
        /// </summary>
        private IMeasurement lastExportedMeasurement;
        /// <summary>
        /// Set when a live export fails with InvalidOperationException. The next
        /// ExportX2GraphToSpreadsheetWork call skips its export once and clears the flag.
        /// </summary>
        private bool preventDoubleExport;
        private readonly IDomain myDomain;
        /// <summary>
        /// GetComExceptionMessage compares a COMException's ErrorCode with this value to choose the
        /// merged-cell message. Any other code gets the password-protected message.
        /// </summary>
        private const int errorCodeExportToMergedCell = -2146827284;

        private bool existHistory;

        /// <summary>
        /// Dispatcher of the thread that ran the constructor. Handlers that find themselves on
        /// another thread re-post themselves here.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher dispatcher;

        /// <summary>
        /// Stays null until UpdateExportLogic runs and is replaced on every later call.
        /// IsExportAreaEmpty, FindEmptyExportArea and the export paths use it without a null check,
        /// so SetExportData or UpdateExportLogic has to run first.
        /// </summary>
        private IExcelExportLogic exportLogic;
        /// <summary>
        /// Static, so a single lock serialises live exports across every controller instance.
        /// </summary>
        private static readonly object mutex = new object();

        public event Action<string> LocalErrorOccurred;
        public event Action<string> UnmergeErrorOccurred;
        public event Action NoExportColumnsSelected;
        public event Action<IMeasurement, string> ExportWarning;
        public event Action<IMeasurement, string, string, string> ExportCancelled;
        public event Action<string> ProtectedViewErrorOccurred;
        public event PropertyChangedEventHandler PropertyChanged;

        public bool EnableExcelWarnings { get; set; } = true;

        /// <summary>
        /// Has to be constructed on the thread whose dispatcher should own the UI-facing
        /// notifications, because CurrentDispatcher is captured here.
        /// </summary>
        public SpreadsheetController(ISessionController sessionController, IDomain domain)
        {
            dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            myDomain = domain;

            mySpreadsheetWrapper = new SpreadsheetWrapper();
            mySpreadsheetModel = new SpreadsheetModel(mySpreadsheetWrapper);

            mySessionController = sessionController;
            // Dispose removes this subscription.
            mySessionController.MeasurementReceivedFromInstrument += OnLiveMeasurementReceived;

            AttachSpreadsheetEventListeners();
            // ExcelRow is static, so it is shared by all instances. It is reset to 1 here and on
            // every connection change, and it grows by the rows added in manual exports.
            ExcelRow = 1;
        }

        private static long ExcelRow { get; set; }

        public ExcelExportFormat ExportFormat { get; set; }

        public IEnumerable<string> ColumnsToExportKeys
        {
            get => myColumnsToExportKeys;
            set
            {
                // object.Equals compares collections by reference unless the type overrides
                // Equals. A new sequence holding the same keys therefore still counts as a change
                // and raises the notification.
                if (Equals(myColumnsToExportKeys, value)) return;

                myColumnsToExportKeys = value;
                NotifyPropertyChanged(nameof(ColumnsToExportKeys));
            }
        }

        public UnitsExcelExport UnitsExcelExport
        {
            get => myUnitsExcelExport;
            set
            {
                if (myUnitsExcelExport == value) return;

                myUnitsExcelExport = value;
                NotifyPropertyChanged(nameof(UnitsExcelExport));
            }
        }

        public bool IsProtectedViewActive
        {
            get
            {
                // Versions below 14 are reported as having no protected view, so
                // ProtectedViewWindows is never queried on them.
                if (ExcelUtils.GetExcelMainVersionNo() < 14) return false;

                var excelApp = mySpreadsheetWrapper.GetRunningApplicationInstance();
                // Any failure here is written to the console and treated as "no protected view".
                // This includes a null application instance, which fails with
                // NullReferenceException.
                try
                {
                    return excelApp.ProtectedViewWindows.Count > 0;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }

                return false;
            }
        }

        public SpreadsheetWrapper SpreadsheetWrapper => mySpreadsheetWrapper;

        public bool ExistHistory
        {
            get => existHistory;
            set
            {
                existHistory = value;
                NotifyPropertyChanged(nameof(ExistHistory));
            }
        }

        /// <summary>
        /// The flag is stored in the wrapper, and the controller only raises the notification. The
        /// setter notifies even when the value is unchanged, as the next four wrapper-backed
        /// properties also do.
        /// </summary>
        public bool AutoSend
        {
            get => mySpreadsheetWrapper.AutoExport;
            set
            {
                mySpreadsheetWrapper.AutoExport = value;
                NotifyPropertyChanged(nameof(AutoSend));
            }
        }

        public bool InstrumentX2Connected
        {
            get => mySpreadsheetWrapper.InstrumentX2Connected;
            set
            {
                mySpreadsheetWrapper.InstrumentX2Connected = value;
                NotifyPropertyChanged(nameof(InstrumentX2Connected));
            }
        }

        public bool IncludeWaveform
        {
            get => mySpreadsheetWrapper.IncludeWaveform;
            set
            {
                mySpreadsheetWrapper.IncludeWaveform = value;
                NotifyPropertyChanged(nameof(IncludeWaveform));
            }
        }

        public bool OnlyData
        {
            get => mySpreadsheetWrapper.OnlyData;
            set
            {
                mySpreadsheetWrapper.OnlyData = value;
                NotifyPropertyChanged(nameof(OnlyData));
            }
        }

        public bool AutoSendLive
        {
            get => mySpreadsheetWrapper.AutoExportLive;
            set
            {
                mySpreadsheetWrapper.AutoExportLive = value;
                NotifyPropertyChanged(nameof(AutoSendLive));
            }
        }

        public bool Connected => mySpreadsheetWrapper.Connected;

        /// <summary>
        /// True only when an application wrapper is selected and that wrapper reports Ready. A null
        /// wrapper fails the property pattern.
        /// </summary>
        public bool Ready => mySpreadsheetModel.SelectedApplicationWrapper is {Ready: true};

        public ReadOnlyObservableCollection<WorkbookListItem> Workbooks => mySpreadsheetModel.WorkbookListItems;

        public ReadOnlyObservableCollection<WorksheetListItem> Worksheets => mySpreadsheetModel.WorksheetListItems;

        public WorkbookListItem SelectedWorkbook
        {
            get => mySpreadsheetModel.SelectedWorkbookListItem;
            set
            {
                // Re-selecting the same item does nothing. Null is stored but raises no
                // notification.
                if (value == mySpreadsheetModel.SelectedWorkbookListItem)
                    return;

                mySpreadsheetModel.SelectedWorkbookListItem = value;
                if (value == null) return;

                // Raises the notification for SelectedWorksheet, not for SelectedWorkbook.
                NotifyPropertyChanged(nameof(SelectedWorksheet));
            }
        }

        public WorksheetListItem SelectedWorksheet
        {
            get => mySpreadsheetModel.SelectedWorksheetListItem;

            set
            {
                // Null is stored and announced like any other value.
                mySpreadsheetModel.SelectedWorksheetListItem = value;
                NotifyPropertyChanged(nameof(SelectedWorksheet));

                if (value == null) return;

                // Picking any non-null sheet, even the one already selected, clears ExistHistory
                // and the export logic's undo/redo history.
                ClearExportHistory();
            }
        }

        public ExcelCell SelectedCell
        {
            get => mySpreadsheetModel.SelectedCell;

            set
            {
                mySpreadsheetModel.SelectedCell = value;
                NotifyPropertyChanged(nameof(SelectedCell));
            }
        }

        /// <summary>
        /// Keep in step with DetachSpreadsheetEventListeners so that Dispose removes each handler
        /// added here.
        /// </summary>
        private void AttachSpreadsheetEventListeners()
        {
            mySpreadsheetWrapper.ConnectionChange += OnConnectionChanged;
            mySpreadsheetWrapper.WorkbookOpen += OnWorkbookOpened;
            mySpreadsheetWrapper.WorkbookClose += OnWorkbookClosed;
            mySpreadsheetWrapper.WorkbookActivate += OnWorkbookActivated;
            mySpreadsheetWrapper.WorkbookRename += OnWorkbookRenamed;
            mySpreadsheetWrapper.WorksheetInsert += OnWorksheetInserted;
            mySpreadsheetWrapper.WorksheetDelete += OnWorksheetDeleted;
            mySpreadsheetWrapper.WorksheetRename += OnWorksheetRenamed;
            mySpreadsheetWrapper.WorkbookProtectedViewOpen += OnWorkbookProtectedViewOpen;
        }

        private void DetachSpreadsheetEventListeners()
        {
            mySpreadsheetWrapper.ConnectionChange -= OnConnectionChanged;
            mySpreadsheetWrapper.WorkbookOpen -= OnWorkbookOpened;
            mySpreadsheetWrapper.WorkbookClose -= OnWorkbookClosed;
            mySpreadsheetWrapper.WorkbookActivate -= OnWorkbookActivated;
            mySpreadsheetWrapper.WorkbookRename -= OnWorkbookRenamed;
            mySpreadsheetWrapper.WorksheetInsert -= OnWorksheetInserted;
            mySpreadsheetWrapper.WorksheetDelete -= OnWorksheetDeleted;
            mySpreadsheetWrapper.WorksheetRename -= OnWorksheetRenamed;
            mySpreadsheetWrapper.WorkbookProtectedViewOpen -= OnWorkbookProtectedViewOpen;
        }

        /// <summary>
        /// When called off the dispatcher thread, the call is re-queued with BeginInvoke and
        /// returns at once. The caller does not wait for the refresh to finish.
        /// </summary>
        public void Refresh(bool tryKeepSelection = false)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => Refresh(tryKeepSelection)));
                return;
            }

            // The wrapper is refreshed first and the model is rebuilt from it afterwards.
            mySpreadsheetWrapper.Refresh();
            mySpreadsheetModel.Update();

            // Without tryKeepSelection, the selected cell snaps back to the wrapper's
            // ExportStartCell.
            if (!tryKeepSelection)
                SelectedCell = new ExcelCell(mySpreadsheetWrapper.ExportStartCell);

            NotifyPropertyChanged(nameof(Workbooks));
            NotifyPropertyChanged(nameof(Worksheets));
            NotifyPropertyChanged(nameof(SelectedWorkbook));
            NotifyPropertyChanged(nameof(SelectedWorksheet));
        }


        /// <summary>
        /// Like the other Excel event handlers here, it re-posts itself to the dispatcher thread
        /// before touching the model or raising PropertyChanged.
        /// </summary>
        private void OnConnectionChanged(object sender, EventArgs e)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => OnConnectionChanged(sender, e)));
                return;
            }

            mySpreadsheetWrapper.LogConsole(nameof(SpreadsheetController), "Event - Connection Changed", "Connected?", mySpreadsheetWrapper.Connected.ToString());

            // The model is cleared only on disconnect. ExcelRow below is reset on both connect and
            // disconnect.
            if (!Connected) mySpreadsheetModel.Reset();

            ExcelRow = 1;
            NotifyPropertyChanged(nameof(Workbooks));
            NotifyPropertyChanged(nameof(Worksheets));
            NotifyPropertyChanged(nameof(SelectedWorkbook));
            NotifyPropertyChanged(nameof(SelectedWorksheet));
            NotifyPropertyChanged(nameof(Connected));
        }

        /// <summary>
        /// Only rebuilds the model. No PropertyChanged is raised for the new workbook.
        /// </summary>
        private void OnWorkbookOpened(object sender, EventArgsWorkbook e)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => OnWorkbookOpened(sender, e)));
                return;
            }

            mySpreadsheetWrapper.LogConsole(nameof(SpreadsheetController), "Event - Workbook Open/New", "Workbook", e.WorkbookWrapper.Name);
            mySpreadsheetModel.Update();
        }

        private void OnWorkbookClosed(object sender, EventArgsWorkbookClose e)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => OnWorkbookClosed(sender, e)));
                return;
            }

            mySpreadsheetWrapper.LogConsole(nameof(SpreadsheetController), "Event - Workbook Close", "Workbook", e.WorkbookName);

            // Closing any workbook other than the selected one, compared by name, changes nothing
            // here.
            if (SelectedWorkbook == null || SelectedWorkbook.Name != e.WorkbookName) return;

            mySpreadsheetModel.RefreshWorkbookListItems();
            ClearExportHistory();
            NotifyPropertyChanged(nameof(Workbooks));
            NotifyPropertyChanged(nameof(Worksheets));
            NotifyPropertyChanged(nameof(SelectedWorkbook));
            NotifyPropertyChanged(nameof(SelectedWorksheet));

            // Once the last workbook is gone, the wrapper is marked as disconnected.
            if (Workbooks.Count == 0)
                mySpreadsheetWrapper.SetConnected(false);
        }

        private void OnWorkbookActivated(object sender, EventArgsWorkbook e)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => OnWorkbookActivated(sender, e)));
                return;
            }

            mySpreadsheetWrapper.LogConsole(nameof(SpreadsheetController), "Event - Workbook Activation", "Workbook", e.WorkbookWrapper.Name);
        }

        private void OnWorkbookRenamed(object sender, EventArgsWorkbookRename e)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => OnWorkbookRenamed(sender, e)));
                return;
            }

            mySpreadsheetWrapper.LogConsole(nameof(SpreadsheetController), "Event - Workbook Rename", "Workbook", e.NameBefore);
            mySpreadsheetModel.RefreshWorkbookListItems();
            NotifyPropertyChanged(nameof(Workbooks));
            NotifyPropertyChanged(nameof(SelectedWorkbook));
        }

        /// <summary>
        /// Not re-posted to the dispatcher, so subscribers are called on whatever thread the
        /// wrapper raises the event from.
        /// </summary>
        private void OnWorkbookProtectedViewOpen(object sender, string e)
        {
            ProtectedViewErrorOccurred?.Invoke(Strings.SpreadsheetController_ExcelProtectedView_Warning + " " + e);
        }

        private void OnWorksheetInserted(object sender, EventArgsWorksheet e)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => OnWorksheetInserted(sender, e)));
                return;
            }

            mySpreadsheetWrapper.LogConsole(nameof(SpreadsheetController), "Event - Worksheet Insert: ", "", e.ToString());
            UpdateWorksheetsListAndNotifyUI(e.WorkbookName);
        }

        private void OnWorksheetDeleted(object sender, EventArgsWorksheet e)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => OnWorksheetDeleted(sender, e)));
                return;
            }

            mySpreadsheetWrapper.LogConsole(nameof(SpreadsheetController), "Event - Worksheet Delete: ", "", e.ToString());
            UpdateWorksheetsListAndNotifyUI(e.WorkbookName);
        }

        private void OnWorksheetRenamed(object sender, EventArgsWorksheet e)
        {
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => OnWorksheetRenamed(sender, e)));
                return;
            }

            mySpreadsheetWrapper.LogConsole(nameof(SpreadsheetController), "Event - Worksheet Rename: ", "", e.ToString());
            UpdateWorksheetsListAndNotifyUI(e.WorkbookName);
        }

        /// <summary>
        /// Acts only for events about the selected workbook. With no workbook selected, Equals
        /// receives null and returns false, so nothing is refreshed.
        /// </summary>
        private void UpdateWorksheetsListAndNotifyUI(string workbookName)
        {
            if (string.IsNullOrEmpty(workbookName))
                return;

            if (!workbookName.Equals(SelectedWorkbook?.Name))
                return;

            mySpreadsheetModel.RefreshWorksheetListItems();
            NotifyPropertyChanged(nameof(Worksheets));
            NotifyPropertyChanged(nameof(SelectedWorksheet));
        }

        /// <summary>
        /// Auto-export entry point. It exports a measurement only when connected and when AutoSend
        /// or AutoSendLive is on. Example: with AutoSend on and AutoSendLive off, a Progressed
        /// measurement stops at the second check and a Completed one goes on.
        /// </summary>
        private void OnLiveMeasurementReceived(IMeasurement measurement)
        {
            if (!Connected || (!AutoSend && !AutoSendLive))
                return;

            if (measurement.Type != MeasurementType.Completed && !AutoSendLive)
                return;

            // With AutoSendLive on, anything whose DateTime equals that of the last exported
            // Progressed measurement is skipped, whatever its own Type.
            if (AutoSendLive && lastExportedMeasurement is {Type: MeasurementType.Progressed} && lastExportedMeasurement.DateTime == measurement.DateTime)
                return;

            // Readiness is checked before the lock is taken, so the other warnings below are
            // raised only under the lock.
            if (!Ready)
            {
                ExportWarning?.Invoke(measurement, GetWarningMessage(Strings.SpreadsheetController_ExcelNotReady));
                return;
            }

            lock (mutex)
            {
                try
                {
                    var exapp = SpreadsheetWrapper.GetRunningApplicationInstance();
                    if (exapp == null)
                    {
                        ExportWarning?.Invoke(measurement, GetWarningMessage(Strings.SpreadsheetController_ExcelComError));
                        return;
                    }

                    // Switches to the Application object of the running instance before the
                    // edit-mode probe.
                    exapp = exapp.Application;
                    if (IsInEditMode(ref exapp))
                    {
                        ExportWarning?.Invoke(measurement, GetWarningMessage(Strings.SpreadsheetController_ExcelIsInEditMode));
                        return;
                    }

                    // A false result means a Custom export with no column keys. SetExportData has
                    // already raised NoExportColumnsSelected in that case.
                    if (!SetExportData(new List<IMeasurement> {measurement}))
                        return;
                    // A missing or non-bool OverwriteOnAutoExport setting counts as false, so an
                    // occupied export area cancels the export and reports where it would have
                    // gone.
                    if (!(myDomain.AppSettings["OverwriteOnAutoExport"] as bool? ?? false) && !IsExportAreaEmpty())
                    {
                        exportLogic.GetSheetAndBookName(out var sheetName, out var bookName);
                        ExportCancelled?.Invoke(measurement, exportLogic.ExportArea?.StartCell?.Name ?? "Unknown", sheetName ?? "Unknown", bookName ?? "Unknown");
                        return;
                    }

                    // No worker is passed because this export runs inline under the lock.
                    var rowsAdded = exportLogic.Export(null, IncludeWaveform, OnlyData);
                    lastExportedMeasurement = measurement;
                    // Moves the selection below the new rows. Example: start row 5, 3 rows added,
                    // so the next export starts at row 8 in the same column.
                    SelectedCell = new ExcelCell(SelectedCell.Row + rowsAdded, SelectedCell.Column);
                    SetActiveCell(SelectedCell);
                    // Set even when Export added no rows.
                    ExistHistory = true;
                }
                catch (InvalidOperationException)
                {
                    // ExportX2GraphToSpreadsheetWork reads and clears this flag.
                    preventDoubleExport = true; // This prevents a message arriving on connection to cause a double export.
                    ExportWarning?.Invoke(measurement, GetWarningMessage(Strings.SpreadsheetController_ExcelNotReady));
                }
                catch (COMException)
                {
                    ExportWarning?.Invoke(measurement, GetWarningMessage(Strings.SpreadsheetController_ExcelComError));
                }
            }
        }

        #region X2: Edit Behaviour

        /// Returns true if exapp is in EditMode.
        /// exapp : Excel.Application object.
        private static bool IsInEditMode(ref Application exapp)
        {
            // If Interactive is already false, the probe is skipped and the method reports no edit
            // mode.
            if (exapp.Interactive == false)
                return false;

            try
            {
                exapp.Interactive = false; // This generates an exception if Excel is editing a cell.
                exapp.Interactive = true; // If no exception, restore Interactive to True (default).
                return false; // Not in EditMode.
            }
            catch // Excel application is in edit mode, I cannot set Interactive to false.
            {
                return true; // Excel application is in edit mode.
            }
        }

        #endregion

        /// <summary>
        /// Saves the active workbook, activates the selected one so that ActiveCell and ActiveSheet
        /// refer to it, copies both into the selection, then re-activates the saved workbook.
        /// Single throws unless exactly one listed sheet has the active sheet's Index. Assigning
        /// SelectedWorksheet also clears the export history.
        /// </summary>
        public void ChangeCellToSelectedCellOfSelectedSheet()
        {
            var selectedApplication = mySpreadsheetModel.SelectedApplicationWrapper.Application;
            var book = selectedApplication.ActiveWorkbook;
            SelectedWorkbook.Wrapper.Workbook.Activate();
            SelectedCell = new ExcelCell(selectedApplication.ActiveCell);
            SelectedWorksheet = Worksheets.Single(it => it.Wrapper.Worksheet.Index == ((Worksheet)selectedApplication.ActiveSheet).Index);

            book.Activate();
            NotifyPropertyChanged(nameof(SelectedCell));
        }

        /// <summary>
        /// Reads the application's active cell, whichever workbook is active, not the selected one.
        /// </summary>
        public ExcelCell GetActiveCell()
        {
            return new ExcelCell(mySpreadsheetModel.SelectedApplicationWrapper.Application.ActiveCell);
        }

        /// <summary>
        /// When auto-export is on, the auto-export-disabled notice is added on a new line after the
        /// message.
        /// </summary>
        private string GetWarningMessage(string message)
        {
            if (AutoSend || AutoSendLive)
                return message + "\n" + Strings.SpreadsheetController_ExcelAutoExportDisabled;

            return message;
        }

        /// <summary>
        /// Moves Excel's selection to the given cell unless the KeepSelectedCellInExcel setting is
        /// true. A missing or non-bool setting counts as false.
        /// </summary>
        private void SetActiveCell(ExcelCell cell)
        {
            //in order to hide active selection, use result of below mentioned boolean expression
            if (myDomain.AppSettings["KeepSelectedCellInExcel"] as bool? ?? false)
                return;

            Worksheet activeSheet;
            Worksheet worksheet;
            // Any failure while resolving the sheets, for example a missing selection, ends the
            // method silently.
            try
            {
                var application = SelectedWorkbook.Wrapper.Parent.Application;
                activeSheet = (Worksheet)application.ActiveWorkbook.ActiveSheet;
                worksheet = SelectedWorksheet.Wrapper.Worksheet;
            }
            catch (Exception)
            {
                return;
            }

            if (worksheet == null || activeSheet == null)
                return;
            // Range.Select works only on the active sheet, so nothing is selected unless the
            // chosen worksheet is the one showing in the active workbook.
            if (!worksheet.Equals(activeSheet))
                return;
            // Passing cell.Name as both corners gives a single-cell range.
            activeSheet.Range[cell.Name, cell.Name].Select();
        }

        public void ClearExportHistory()
        {
            ExistHistory = false;
            // The null-conditional skips the export logic when it has not been created yet.
            exportLogic?.ClearExportHistory();
        }

        private void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }


        private IEnumerable<string> myColumnsToExportKeys;
        private UnitsExcelExport myUnitsExcelExport;
        /// <summary>
        /// Redo. It is ignored while the worker is busy. It looks up the history entry at
        /// SelectedCell and exports that measurement again. NullReferenceException and COMException
        /// are rethrown as InvalidOperationException with the not-connected and not-ready messages.
        /// </summary>
        public void ExportLastDeletedRow()
        {
            if (BackgroundWorker.IsBusy) return;

            DoWork(() =>
            {
                try
                {
                    var excelCell = new ExcelCell(SelectedCell.Row, SelectedCell.Column);
                    var measurement = exportLogic.GetExportHistoryAt(excelCell);

                    if (measurement == null) return;

                    ExportDeletedMeasurement(measurement);
                }
                catch (NullReferenceException)
                {
                    throw new InvalidOperationException(Strings.SpreadsheetController_ExcelNotConnected);
                }
                catch (COMException)
                {
                    throw new InvalidOperationException(Strings.SpreadsheetController_ExcelNotReady);
                }
            });
        }

        /// <summary>
        /// Both are false until an export logic exists. Otherwise the export logic answers for the
        /// current SelectedCell.
        /// </summary>
        public bool CanUndo => exportLogic != null && exportLogic.CanUndo(SelectedCell);
        public bool CanRedo => exportLogic != null && exportLogic.CanRedo(SelectedCell);

        /// <summary>
        /// Reuses the current export logic without rebuilding it, and exports without waveform and
        /// without the only-data option.
        /// </summary>
        private void ExportDeletedMeasurement(IMeasurement measurement)
        {
            IList<IMeasurement> measurements = new List<IMeasurement>();
            measurements.Add(measurement);
            try
            {
                exportLogic.SetExportData(mySessionController.Session.PanelLayouts, measurements, SelectedCell);
                var rowsAdded = exportLogic.Export(BackgroundWorker, false, false);
                ExcelRow += rowsAdded;
                SelectedCell = new ExcelCell(SelectedCell.Row + rowsAdded, SelectedCell.Column);
            }
            catch (NullReferenceException)
            {
                throw new InvalidOperationException(Strings.SpreadsheetController_ExcelNotConnected);
            }
        }

        /// <summary>
        /// Undo. A selection in row 1 or above has nothing above it. Example: SelectedCell at row
        /// 8, column 2 gives newCell at row 7. If history has an entry there, the area from row 7
        /// to LastRowStopCell is cleared and the selection moves to row 7. The selection moves up
        /// by exactly one row, however many rows that export wrote.
        /// </summary>
        public void DeleteLastExportedRow()
        {
            if (BackgroundWorker.IsBusy || SelectedCell.Row <= 1) return;

            DoWork(() =>
            {
                try
                {
                    var newCell = new ExcelCell(SelectedCell.Row - 1, SelectedCell.Column);

                    if (exportLogic.GetExportHistoryAt(newCell) == null) return;

                    SelectedWorksheet.Wrapper.ClearAreaContent(newCell, exportLogic.LastRowStopCell);

                    SelectedCell = newCell;
                }
                catch (NullReferenceException)
                {
                    throw new InvalidOperationException(Strings.SpreadsheetController_ExcelNotConnected);
                }
                catch (COMException)
                {
                    throw new InvalidOperationException(Strings.SpreadsheetController_ExcelNotReady);
                }
            });
        }

        public bool IsExportAreaEmpty()
        {
            return !exportLogic.ContainsDataCells();
        }

        /// <summary>
        /// The area is moved before it is first tested, so a move happens even when the current
        /// area is empty. Moving repeats until ContainsDataCells returns false, and the selection
        /// follows the area's StartCell each time.
        /// </summary>
        public void FindEmptyExportArea()
        {
            do
            {
                exportLogic.ExportArea.Move(0, 1);
                SelectedCell = exportLogic.ExportArea.StartCell;
            } while (!IsExportAreaEmpty());
        }

        /// <summary>
        /// A Custom format with no column keys, whether null or empty, raises
        /// NoExportColumnsSelected and returns false without rebuilding the export logic. Otherwise
        /// the logic is rebuilt from the current settings and loaded with the measurements,
        /// starting at SelectedCell.
        /// </summary>
        public bool SetExportData(IEnumerable<IMeasurement> measurements)
        {
            if (ExportFormat == ExcelExportFormat.Custom)
            {
                if (ColumnsToExportKeys == null || !ColumnsToExportKeys.Any())
                {
                    NoExportColumnsSelected?.Invoke();
                    return false;
                }
            }

            UpdateExportLogic();
            exportLogic.SetExportData(mySessionController.Session.PanelLayouts, measurements, SelectedCell);
            return true;
        }

        /// <summary>
        /// Expects SetExportData to have run. With shouldUnmerge, a failed unmerge raises
        /// UnmergeErrorOccurred and returns false. Otherwise the area is cleared and the export is
        /// handed to DoWork. A COMException caught here is turned into a LocalErrorOccurred
        /// message.
        /// </summary>
        public bool InitiateExcelExport(bool shouldUnmerge)
        {
            if (shouldUnmerge && !IsExportAreaUnmerged())
            {
                ShowContinueUnmergedExportDialog();
                return false;
            }

            try
            {
                exportLogic.ClearContents();
                PerformExcelExport();

                return true;
            }
            catch (COMException exception)
            {
                ShowLocalError(GetComExceptionMessage(exception));
                return false;
            }
        }

        /// <summary>
        /// Tries to unmerge the export area as a side effect of the check. Any exception counts as
        /// "still merged".
        /// </summary>
        private bool IsExportAreaUnmerged()
        {
            try
            {
                exportLogic.Unmerge();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private void ShowContinueUnmergedExportDialog()
        {
            var message = Strings.SpreadsheetController_MeasurementExport_AutoUnmergeFailed;

            UnmergeErrorOccurred?.Invoke(message);
        }

        /// <summary>
        /// Example: a COMException whose ErrorCode equals errorCodeExportToMergedCell gets the
        /// merged-cell text. Every other code gets the password-protected text.
        /// </summary>
        private static string GetComExceptionMessage(COMException ce)
        {
            return ce.ErrorCode == errorCodeExportToMergedCell
                ? Strings.SpreadsheetController_MeasurementExport_CannotExportToMergedCell
                : Strings.SpreadsheetController_MeasurementExport_PasswordProtected;
        }

        private void ShowLocalError(string message)
        {
            LocalErrorOccurred?.Invoke(message);
        }

        /// <summary>
        /// ExcelRow and SelectedCell both advance by rowsAdded. ExistHistory is set only when at
        /// least one row was written.
        /// </summary>
        private void PerformExcelExport()
        {
            DoWork(() =>
            {
                try
                {
                    var rowsAdded = exportLogic.Export(BackgroundWorker, IncludeWaveform, OnlyData);

                    ExcelRow += rowsAdded;
                    SelectedCell = new ExcelCell(SelectedCell.Row + rowsAdded, SelectedCell.Column);
                    SetActiveCell(SelectedCell);
                    if (rowsAdded > 0) ExistHistory = true;
                }
                catch (NullReferenceException)
                {
                    throw new InvalidOperationException(Strings.SpreadsheetController_ExcelNotConnected);
                }
            });
        }

        public void ExportX2GraphToSpreadsheet(IMeasurement measurement)
        {
            DoWork(() => ExportX2GraphToSpreadsheetWork(measurement));
        }

        /// <summary>
        /// If a failed live export set preventDoubleExport, this call skips its export. The flag is
        /// cleared on both paths, so only the next call is skipped.
        /// </summary>
        private void ExportX2GraphToSpreadsheetWork(IMeasurement measurement)
        {
            try
            {
                if (!preventDoubleExport)
                {
                    // Runs on the measurement before the export logic is rebuilt and the data and
                    // chart are written.
                    ExcelExportLogic.PreventTooLargeWaveform(measurement);
                    UpdateExportLogic();
                    exportLogic.ExportX2DataAndGraph(measurement, new ScatterChartBuilder(), false);
                }

                preventDoubleExport = false;
            }
            catch (NullReferenceException)
            {
                throw new InvalidOperationException(Strings.SpreadsheetController_ExcelNotConnected);
            }
            catch (COMException)
            {
                throw new InvalidOperationException(Strings.SpreadsheetController_ExcelNotReady);
            }
        }

        public void UpdateExportLogic()
        {
            try
            {
                // With an R1Controller, a XiView format is swapped for X2. Every other combination
                // uses ExportFormat unchanged.
                exportLogic = SpreadsheetFactory.Create(mySessionController.InstrumentController is Domain.InstrumentCommunication.R1.R1Controller && ExportFormat == ExcelExportFormat.XiView ? ExcelExportFormat.X2 : ExportFormat, mySpreadsheetWrapper, mySpreadsheetModel, ColumnsToExportKeys, UnitsExcelExport);
            }
            catch (ExcelServiceException)
            {
                // The factory's ExcelServiceException is replaced by one carrying the localized
                // connection-failure message.
                throw new ExcelServiceException(Strings.ExcelController_FailedConnection);
            }
        }

        public void Dispose()
        {
            // The wrapper is disposed before its handlers and the measurement subscription are
            // removed.
            mySpreadsheetWrapper.Dispose();
            DetachSpreadsheetEventListeners();
            mySessionController.MeasurementReceivedFromInstrument -= OnLiveMeasurementReceived;
        }

    }
}
