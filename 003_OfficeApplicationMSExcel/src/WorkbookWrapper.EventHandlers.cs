/*
 * Subscribes the wrapper's handlers to four workbook events, and unsubscribes them again: sheet
 * activation, deactivation, new sheet and sheet change. Detach removes exactly the handlers that
 * attach adds.
 */
namespace OfficeApplication.MSExcel
{
  public sealed partial class WorkbookWrapper
  {
    private void AttachEventHandlers()
    {
      this.Workbook.SheetActivate += this.OnWorksheetActivate;
      this.Workbook.SheetDeactivate += this.OnWorksheetDeactivate;
      this.Workbook.NewSheet += this.OnWorksheetInsert;
      this.Workbook.SheetChange += this.OnWorksheetChange;
    }

    private void DetachEventHandlers()
    {
      this.Workbook.SheetActivate -= this.OnWorksheetActivate;
      this.Workbook.SheetDeactivate -= this.OnWorksheetDeactivate;
      this.Workbook.NewSheet -= this.OnWorksheetInsert;
      this.Workbook.SheetChange -= this.OnWorksheetChange;
    }
  }
}
