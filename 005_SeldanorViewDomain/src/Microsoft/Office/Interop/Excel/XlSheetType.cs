/*
 * Mirrors Excel's sheet-type constants as an equivalent type, so the values must stay exactly as
 * Excel defines them.
 */
using System.Runtime.InteropServices;
namespace Microsoft.Office.Interop.Excel
{
    [TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlSheetType")]
    public enum XlSheetType
    {
        xlChart = -4109,
        xlDialogSheet = -4116,
        xlExcel4IntlMacroSheet = 4,
        xlExcel4MacroSheet = 3,
        xlWorksheet = -4167,
    }
}
