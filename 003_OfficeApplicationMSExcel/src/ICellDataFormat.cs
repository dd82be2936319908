namespace OfficeApplication.MSExcel
{
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// One value placed relative to a base cell; Row and Column give the sheet position it lands on.
    /// </summary>
    public interface ICellDataFormat
    {
        int Column { get; }

        int Row { get; }

        ExcelCell Cell { get; set; }

        void WriteData(Worksheet worksheet, int retryTimeLimit);
    }
}
