// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel): the enum values and
// event delegates the project uses, with Excel's numbers.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlSheetType
    {
        xlChart = -4109,
        xlWorksheet = -4167,
    }

    /// <summary>
    /// Excel also defines xlSheetHidden, with the value 0, which this stub lacks.
    /// </summary>
    public enum XlSheetVisibility
    {
        xlSheetVisible = -1,
        xlSheetVeryHidden = 2,
    }

    public enum XlChartType
    {
        xlXYScatterSmoothNoMarkers = 73,
    }

    public enum XlRowCol
    {
        xlColumns = 2,
    }

    public enum XlAxisType
    {
        xlCategory = 1,
        xlValue = 2,
    }

    public enum XlAxisGroup
    {
        xlPrimary = 1,
        xlSecondary = 2,
    }

    public enum XlChartLocation
    {
        xlLocationAutomatic = 3,
    }

    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void AppEvents_ProtectedViewWindowOpenEventHandler(ProtectedViewWindow Pvw);

    public delegate void WorkbookEvents_SheetActivateEventHandler(object Sh);
    public delegate void WorkbookEvents_SheetDeactivateEventHandler(object Sh);
    public delegate void WorkbookEvents_NewSheetEventHandler(object Sh);
    public delegate void WorkbookEvents_SheetChangeEventHandler(object Sh, Range Target);
}
