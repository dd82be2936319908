using OfficeApplication.MSExcel;
using Seldanor.View.Domain.Session;
using System.ComponentModel;

namespace Seldanor.View.Domain.ExcelConnection
{
    /// <summary>
    /// Export logic bound to one target area of a worksheet.
    /// </summary>
    public interface IExcelExportLogic
    {
        ExcelArea ExportArea { get; }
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
        void ExportX2DataAndGraph(IMeasurement measurement, IChartBuilder graphType, bool onlyData);
        /// <summary>
        /// Both names are returned through out parameters, so callers get them together from one
        /// lookup.
        /// </summary>
        void GetSheetAndBookName(out string workSheetName, out string workBookName);
    }
}
