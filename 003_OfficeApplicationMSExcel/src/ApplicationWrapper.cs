/*
 * Keeps a list of wrappers in step with the workbooks of one Excel Application and turns Excel's
 * workbook activity into the internal events WorkbookOpen, WorkbookClose, WorkbookActivation,
 * WorkbookRename and WorkbookProtectedViewOpen. The constructor fills the list first, then
 * attaches handlers and creates the save-as timer. The private On* methods update the list, call
 * DetectWorksheetChanges on every wrapper, then raise the events. A rename is detected after a
 * save-as dialog by polling until Excel is ready and comparing the workbook name with the one
 * recorded before saving.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Security.Permissions;
using System.Timers;
using Microsoft.Office.Interop.Excel;

namespace OfficeApplication.MSExcel
{
	public partial class ApplicationWrapper : IDisposable
	{
		/// <summary>
		/// Wrappers are matched to workbooks by workbook name, not by COM reference.
		/// </summary>
		private readonly List<WorkbookWrapper> workbookWrappers = new List<WorkbookWrapper>();
		/// <summary>
		/// Computed once from Hwnd at construction, so the hash stays fixed even after Dispose
		/// makes Hwnd return -1.
		/// </summary>
		private readonly int hashCode;
		private WorkbookWrapper savingWorkbookWrapper;
		private string savingWorkbookName;
		private Timer saveAsTimer;
		/// <summary>
		/// Poll interval for the save-as timer, in milliseconds.
		/// </summary>
		private const Double checkIntervalInMillis = 10.0;

		public Application Application { get; private set; }
		/// <summary>
		/// Returns -1 when there is no Application or the COM call throws.
		/// </summary>
		public int Hwnd {
			get {
				if (Application == null) return -1;
				try {
					return this.Application.Hwnd;
				} catch (Exception) {
					return -1;
				}
			}
		}
		/// <summary>
		/// A read-only view over the live list, so later adds and removes show through it.
		/// </summary>
		public ReadOnlyCollection<WorkbookWrapper> WorkbookWrappers { get { return new ReadOnlyCollection<WorkbookWrapper>(this.workbookWrappers); } }
		public bool Disposed { get; private set; }

		internal event EventHandler<EventArgsWorkbook> WorkbookOpen;
		internal event EventHandler<EventArgsWorkbookClose> WorkbookClose;
		internal event EventHandler<EventArgsWorkbook> WorkbookActivation;
		internal event EventHandler<EventArgsWorkbookRename> WorkbookRename;
		internal event EventHandler<string> WorkbookProtectedViewOpen;

		public WorkbookWrapper ActiveWorkbook {
			get {
				Workbook currentWorkbook = this.Application.ActiveWorkbook;
				return this.FindInWorkbookWrappers(currentWorkbook);
			}
		}
		public Boolean Ready {
			get {
				if (Application == null) return false;
				try {
					return this.Application.Ready;
				} catch (Exception) {
					return false;
				}
			}
		}

		public ApplicationWrapper(Application application)
		{
			Console.WriteLine("CREATING ApplicationWrapper");//こちらはリリース版でも表示する
			if (application == null) { throw new ArgumentNullException("application"); }

			this.Application = application;
			SetupApplicationWrapper();
			// Taken after setup so the hash reflects the Hwnd of a fully set-up Application.
			this.hashCode = Hwnd.GetHashCode();
		}

		private void  SetupApplicationWrapper() {
			var permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			permission.Demand();

			// With no open workbooks, one is added so the list is never started empty when Excel
			// allows a new book.
			if (this.Application.Workbooks.Count == 0) {
				this.AddDefaultWorkbookToWrappers();
			} else {
				this.AddExistingWorkbooksToWrappers();
			}

			this.AttachEventHandlers();
			this.SetupSaveAsDialogTimer();

			if (this.Application.ActiveSheet != null) {
				this.Application.Visible = true;
			}
		}

		private void AddDefaultWorkbookToWrappers()
		{
			Workbook defaultWorkbook = null;
			try {
				defaultWorkbook = this.Application.Workbooks.Add(Missing.Value);
			} catch {
				//no default Book.
			}

			if (defaultWorkbook == null) { return; }

			var workbookWrapper = new WorkbookWrapper(this, defaultWorkbook);
			this.workbookWrappers.Add(workbookWrapper);
		}

		private void AddExistingWorkbooksToWrappers()
		{
			foreach(Workbook workbook in this.Application.Workbooks) {
				this.workbookWrappers.Add(new WorkbookWrapper(this, workbook));
			}
		}

		private void OnNewWorkbook(Workbook workbook)
		{
			// A new workbook is handled exactly as an opened one.
			DetectWorksheetChanges();
			this.OnWorkbookOpen(workbook);
		}

		private void OnWorkbookOpen(Workbook workbook)
		{
			DetectWorksheetChanges();
			if (workbook == null) { return; }

			// Two wrappers with the same workbook name would make lookups ambiguous, so a second
			// one is refused.
			if (FindInWorkbookWrappers(workbook) != null) {
				throw new Exception("the opened/new workbook wrapper already exuists");
			}

			WorkbookWrapper workbookWrapperOpen = new WorkbookWrapper(this, workbook);
			this.workbookWrappers.Add(workbookWrapperOpen);
			if (this.WorkbookOpen != null) {
				EventArgsWorkbook args = new EventArgsWorkbook(workbookWrapperOpen);
				this.WorkbookOpen(this, args);
			}
		}

		private void OnWorkbookBeforeClose(Workbook workbook, ref bool cancel)
		{
			if (workbook == null) { return; }

			WorkbookWrapper workbookWrapper = this.FindInWorkbookWrappers(workbook);

			// Stays empty if reading the name fails, including when no wrapper matches, and the
			// close event is still raised with it.
			string fullName = ""; 
			try {
				fullName = workbookWrapper.Name;
			} catch (Exception e) {
				Console.WriteLine(e);
			}
			// The name must be read before this, since removal disposes the wrapper.
			this.RemoveWorkbookWrapper(workbookWrapper);

			if (this.WorkbookClose != null) {
				EventArgsWorkbookClose argsClose = new EventArgsWorkbookClose(fullName);
				this.WorkbookClose(this, argsClose);
			}
		}

		private void OnWorkbookActivation(Workbook workbook)
		{
			DetectWorksheetChanges();

			WorkbookWrapper workbookWrapper = FindInWorkbookWrappers(workbook);
			if (workbookWrapper == null) { throw new Exception("cannot find the activated workbook wrapper"); }

			if (this.WorkbookActivation == null) return;

			EventArgsWorkbook args = new EventArgsWorkbook(workbookWrapper);
			if (WorkbookActivation != null) { WorkbookActivation(this, args); }
		}

		private void OnWorkbookBeforeSave(Workbook workbook, Boolean saveAsUi, ref bool cancel)
		{
			DetectWorksheetChanges();

			//save-as detection
			if (!saveAsUi) { return; }
			this.savingWorkbookWrapper = this.FindInWorkbookWrappers(workbook);
			if (this.savingWorkbookWrapper == null) { throw new Exception("cannot find the saving workbook wrapper"); }
			this.savingWorkbookName = this.savingWorkbookWrapper.Name;
			// The timer polls every 10 ms until Excel is ready again, then checks the name.
			this.saveAsTimer.Start();
		}

		private void OnProtectedViewWindowOpen(ProtectedViewWindow pvw)
		{
			WorkbookProtectedViewOpen?.Invoke(this, pvw.SourceName);
		}
		
		private void DetectWorksheetChanges()
		{
			foreach (WorkbookWrapper workbookWrapper in this.WorkbookWrappers) {
				workbookWrapper.DetectWorksheetChanges();
			}
		}

		private void SetupSaveAsDialogTimer()
		{
			if (this.saveAsTimer != null) return;

			this.saveAsTimer = new Timer(ApplicationWrapper.checkIntervalInMillis) { AutoReset = true, Enabled = false };
			this.saveAsTimer.Elapsed += new ElapsedEventHandler(SaveAsTimerElapsed);
		}

		private void SaveAsTimerElapsed(Object sender, ElapsedEventArgs e)
		{
			// While the dialog is open Excel is not Ready, so polling continues until it closes.
			if (!this.Ready) return;
			if (TimerEnable()) {
				saveAsTimer.Stop();
			} else {
				return;
			}
			if (this.savingWorkbookWrapper==null) return;
			// Example: "Book1.xlsx" saved as "Report.xlsx" gives different names, so
			// WorkbookRename fires with the wrapper and "Book1.xlsx"; an unchanged name raises
			// nothing.
			if (this.savingWorkbookName.Equals(this.savingWorkbookWrapper.Name)) { return; }

			NotifyWorkbookRename();

			this.savingWorkbookWrapper = null;
			this.savingWorkbookName = null;
		}

		private void NotifyWorkbookRename()
		{
			if (this.WorkbookRename == null) return;
			
			EventArgsWorkbookRename args = new EventArgsWorkbookRename(this.savingWorkbookWrapper, this.savingWorkbookName);
			this.WorkbookRename(this, args);
		}

		private void RemoveWorkbookWrapper(WorkbookWrapper workbookWrapper)
		{
			if (workbookWrapper == null) { return; }

			this.workbookWrappers.Remove(workbookWrapper);
			// The wrapper is dropped from the list before disposal, so later lookups never return
			// it.
			workbookWrapper.Dispose();
		}

		public Boolean ContainsDataCells(Range range)
		{
			// COUNTA counts non-empty cells, so any value or formula in the range gives true.
			return (int)this.Application.WorksheetFunction.CountA(range) > 0;
		}

		private WorkbookWrapper FindInWorkbookWrappers(Workbook workbook)
		{
			try {
				// Returns null for a null workbook or when reading a name throws, such as on a
				// closed COM object.
				return (workbook == null) ? null : this.workbookWrappers.Find(item => item.Workbook.Name.Equals(workbook.Name));
			} catch (Exception e) {
				Console.WriteLine(e);
				return null;
			}
		}

		public override bool Equals(object other)
		{
			if (other == null) return false;
			if (ReferenceEquals(this, other)) return true;
			if (other.GetType() != this.GetType()) return false;

			return Equals((ApplicationWrapper)other);
		}

		private bool Equals(ApplicationWrapper other)
		{
			// Compares the current window handles, so two wrappers of the same Excel window are
			// equal.
			return this.Hwnd == other.Hwnd;
		}

		public override int GetHashCode()
		{
			return this.hashCode;
		}

		public override string ToString()
		{
			string bookNames = string.Empty;
			foreach(WorkbookWrapper item in this.WorkbookWrappers) {
				// Example: Hwnd 1234 with books "A" and "B" builds "A, B, " here, and the trailing
				// ", " is cut below to give "1234:(A, B)".
				if (!string.IsNullOrEmpty(item.ToString())) { bookNames = bookNames + item?.ToString() + ", "; }
			}

			if (!string.IsNullOrEmpty(bookNames)) { bookNames = bookNames.Substring(0, bookNames.Length - 2); }
			return string.Format("{0}:({1})", this.Hwnd, bookNames);
		}

		public void Dispose()
		{
			// Repeat calls do nothing.
			if (this.Disposed) { return; }

			SecurityPermission permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			permission.Demand();

			// Every wrapper is disposed even after one fails; if any reports not disposed,
			// disposal stops here and Excel is left running.
			if (!DisposeWorkbookWrappers()) {
				throw new ObjectDisposedException("cannot dispose a workbook");
			}
			
			DetachEventHandlers();
			DetachEventListeners();

			try {
				// Quit comes after workbook wrappers are disposed and handlers detached, so no
				// handler runs against a closing Application.
				this.Application.Quit();
			} catch {
				// Excelが閉じられている
				//当初はGCのタイミングのズレだと思っていたが、
				//大量に生成しないと例外を返さないので、COMの参照の問題のようだ。
				//パフォーマンスの為、catch文は個々に入れず、ここでは仕方なく呑む。
			}

			Console.WriteLine("DISPOSING Excel Application and releasing ComObject...");
			// FinalReleaseComObject drops all runtime references to the Excel COM object so the
			// process can exit.
			if (System.Runtime.InteropServices.Marshal.IsComObject(this.Application)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(this.Application);

			workbookWrappers.Clear();
			if (this.TimerEnable()) { this.saveAsTimer.Stop(); }
			this.saveAsTimer = null;
			this.Application = null;
			this.Disposed = true;
		}

		private Boolean TimerEnable()
		{
			return (this.saveAsTimer != null && this.saveAsTimer.Enabled);
		}

		private Boolean DisposeWorkbookWrappers()
		{
			Boolean succeeded = true;
			foreach (var workbookWrapper in this.workbookWrappers) {
				workbookWrapper.Dispose();
				// Dispose runs before the check, so a failure does not skip later wrappers.
				succeeded = succeeded && workbookWrapper.Disposed;
			}
			return succeeded;
		}

		private void DetachEventListeners()
		{
			// Clears every subscriber, so nothing outside keeps this wrapper alive after disposal.
			WorkbookOpen = null;
			WorkbookActivation = null;
			WorkbookClose = null;
			WorkbookRename = null;
			WorkbookProtectedViewOpen = null;
		}
	}
}
