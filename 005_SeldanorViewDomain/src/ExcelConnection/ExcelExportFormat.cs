/*
 * Lists the three layouts a spreadsheet export can be set to.
 */
namespace Seldanor.View.Domain.ExcelConnection
{
    public enum ExcelExportFormat
    {
        X2,
        XiView,
        Custom
    }
}
