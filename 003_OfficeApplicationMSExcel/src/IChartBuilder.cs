namespace OfficeApplication.MSExcel
{
    using System.Collections.Generic;

    /// <summary>
    /// Builds charts from data columns already written to a sheet.
    /// </summary>
    public interface IChartBuilder
    {
        void CreateChart<T>(
            WorksheetWrapper worksheet,
            IList<ChartBuilderData<T>> timeLine,
            IList<ChartBuilderData<T>> valueAxisData,
            string sheetName,
            string chartTitle);
    }
}
