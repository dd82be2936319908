/*
 * Subscribes the wrapper's handlers to six Excel application events, and unsubscribes them again:
 * new workbook, workbook opened, before close, activation, before save and protected-view window
 * opened. Both methods pair the same events with the same handlers, so a detach after an attach
 * removes every subscription that was added.
 */
namespace OfficeApplication.MSExcel
{
	public partial class ApplicationWrapper
	{
		private void AttachEventHandlers()
		{
			this.Application.NewWorkbook += this.OnNewWorkbook;
			this.Application.WorkbookOpen += this.OnWorkbookOpen;
			this.Application.WorkbookBeforeClose += this.OnWorkbookBeforeClose;
			this.Application.WorkbookActivate += this.OnWorkbookActivation;
			this.Application.WorkbookBeforeSave += this.OnWorkbookBeforeSave;
			this.Application.ProtectedViewWindowOpen += this.OnProtectedViewWindowOpen;
		}

		private void DetachEventHandlers()
		{
			this.Application.NewWorkbook -= this.OnNewWorkbook;
			this.Application.WorkbookOpen -= this.OnWorkbookOpen;
			this.Application.WorkbookBeforeClose -= this.OnWorkbookBeforeClose;
			this.Application.WorkbookActivate -= this.OnWorkbookActivation;
			this.Application.WorkbookBeforeSave -= this.OnWorkbookBeforeSave;
			this.Application.ProtectedViewWindowOpen -= this.OnProtectedViewWindowOpen;
		}
	}
}
