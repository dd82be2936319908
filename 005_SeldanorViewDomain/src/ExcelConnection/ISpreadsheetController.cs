/*
 * Declares how the domain drives the export of measurements into an open spreadsheet application.
 * A caller picks a target from the read-only Workbooks and Worksheets lists, sets options such as
 * ExportFormat, ColumnsToExportKeys and UnitsExcelExport, passes measurements to SetExportData,
 * and then starts writing with InitiateExcelExport. DeleteLastExportedRow and ExportLastDeletedRow
 * act on the last exported row, and CanUndo and CanRedo report their availability. Problems reach
 * the caller through the events declared first.
 */
using OfficeApplication.MSExcel;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Seldanor.View.Domain.ExcelConnection
{
    public interface ISpreadsheetController : IThreadHandler, IDisposable
    {
        event PropertyChangedEventHandler PropertyChanged;
        event Action<string> LocalErrorOccurred;
        event Action<string> UnmergeErrorOccurred;
        event Action NoExportColumnsSelected;
        event Action<IMeasurement, string> ExportWarning;
        event Action<IMeasurement, string, string, string> ExportCancelled;
        event Action<string> ProtectedViewErrorOccurred;
        bool ExistHistory { get; set; }
        bool AutoSend { get; set; }
        bool InstrumentX2Connected { get; set; }
        bool IncludeWaveform { get; set; }
        bool OnlyData { get; set; }
        bool AutoSendLive { get; set; }
        bool Connected { get; }
        bool Ready { get; }
        ReadOnlyObservableCollection<WorkbookListItem> Workbooks { get; }
        ReadOnlyObservableCollection<WorksheetListItem> Worksheets { get; }
        WorksheetListItem SelectedWorksheet { get; set; }
        WorkbookListItem SelectedWorkbook { get; set; }

        void ExportLastDeletedRow();
        void DeleteLastExportedRow();
        void ExportX2GraphToSpreadsheet(IMeasurement measurement);

        bool EnableExcelWarnings { get; set; }
        ExcelExportFormat ExportFormat { get; set; }
        IEnumerable<string> ColumnsToExportKeys { get; set; }
        /// <summary>
        /// UnitsExcelExport has alias members, so InColumns equals UnitsInColumns and NoRelevant
        /// equals NoSelected, and a comparison against either name matches the same stored value.
        /// </summary>
        UnitsExcelExport UnitsExcelExport { get; set; }

        /// <summary>
        /// True if a spreadsheet application is open and a workbook is opened in protectedView. False in all other cases.
        /// </summary>
        bool IsProtectedViewActive { get; }

        /// <summary>
        /// Unlike SetExportData on IExcelExportLogic, this overload takes no layouts or start cell
        /// and returns a bool instead of nothing.
        /// </summary>
        bool SetExportData(IEnumerable<IMeasurement> measurements);
        void Refresh(bool tryKeepSelection = false);
        void ChangeCellToSelectedCellOfSelectedSheet();
        bool IsExportAreaEmpty();
        void FindEmptyExportArea();
        bool InitiateExcelExport(bool shouldUnmerge);
        void UpdateExportLogic();
        void ClearExportHistory();
        bool CanUndo { get; }
        bool CanRedo { get; }
    }
}
