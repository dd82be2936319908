using OfficeApplication.MSExcel;
using Seldanor.View.Domain.Session;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Seldanor.View.Domain.ExcelConnection
{
    /// <summary>
    /// Export logic bound to one target area of a worksheet.
    /// </summary>
    public interface IExcelExportLogic
    {
        ExcelArea ExportArea { get; }
        /// <summary>
        /// The right-hand cell of the last row written.
        /// </summary>
        ExcelCell LastRowStopCell { get; }
        /// <summary>
        /// Lays out one row per measurement from the given cell; Export writes them.
        /// </summary>
        void SetExportData(ObservableCollection<PanelLayout> layouts, IEnumerable<IMeasurement> measurements, ExcelCell cell);
        /// <summary>
        /// The measurement last exported to the row of the given cell, or null.
        /// </summary>
        IMeasurement GetExportHistoryAt(ExcelCell cell);
        bool CanUndo(ExcelCell cell);
        bool CanRedo(ExcelCell cell);
        bool ContainsDataCells();
        void Unmerge();
        void ClearContents();
        int Export();
        /// <summary>
        /// Progress is reported through the given worker; onlyData and includeWaveForm narrow or
        /// widen what is written.
        /// </summary>
        int Export(BackgroundWorker progressReporter, bool includeWaveForm = false, bool onlyData = false);
        void ClearExportHistory();
        void ExportX2DataAndGraph(IMeasurement measurement, IChartBuilder chartBuilder, bool onlyData);
        /// <summary>
        /// Both names are returned through out parameters, so callers get them together from one
        /// lookup.
        /// </summary>
        void GetSheetAndBookName(out string workSheetName, out string workBookName);
    }
}
