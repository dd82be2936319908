// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel): an in-memory Excel
// application with its workbooks, raising the application events the project listens to.
namespace Microsoft.Office.Interop.Excel
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// The members of an Excel application; Application is the object itself.
    /// </summary>
    public abstract class _Application
    {
        private static int lastHwnd;

        protected _Application()
        {
            Hwnd = Interlocked.Increment(ref lastHwnd);
            Workbooks = new Workbooks((Application)this);
            WorksheetFunction = new WorksheetFunction();
            ProtectedViewWindows = new ProtectedViewWindows();
            Interactive = true;
        }

        public Application Application => (Application)this;

        public int Hwnd { get; }

        public Workbooks Workbooks { get; }

        public Workbook ActiveWorkbook { get; internal set; }

        public object ActiveSheet => ActiveWorkbook?.ActiveSheet;

        public Range ActiveCell => (ActiveSheet as _Worksheet)?.ActiveCell;

        /// <summary>
        /// The stand-in never edits a cell nor shows a dialog, so it is always ready.
        /// </summary>
        public bool Ready => true;

        public bool Visible { get; set; }

        public bool Interactive { get; set; }

        public string Version => "16.0";

        public WorksheetFunction WorksheetFunction { get; }

        public ProtectedViewWindows ProtectedViewWindows { get; }

        public event AppEvents_NewWorkbookEventHandler NewWorkbook;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_ProtectedViewWindowOpenEventHandler ProtectedViewWindowOpen;

        /// <summary>
        /// Closes every workbook and hides the window.
        /// </summary>
        public void Quit()
        {
            Workbooks.List.Clear();
            ActiveWorkbook = null;
            Visible = false;
        }

        internal void RaiseNewWorkbook(Workbook workbook) => NewWorkbook?.Invoke(workbook);

        internal void RaiseWorkbookActivate(Workbook workbook) => WorkbookActivate?.Invoke(workbook);
    }

    public class Application : _Application
    {
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application application;
        private int lastBookNumber;

        internal Workbooks(Application application)
        {
            this.application = application;
        }

        internal List<Workbook> List { get; } = new List<Workbook>();

        public int Count => List.Count;

        /// <summary>
        /// Adds an empty workbook "BookN" with one sheet, makes it active and raises NewWorkbook.
        /// The template is not read.
        /// </summary>
        public Workbook Add(object Template)
        {
            var workbook = new Workbook(application, "Book" + ++lastBookNumber);
            List.Add(workbook);
            application.ActiveWorkbook = workbook;
            application.RaiseNewWorkbook(workbook);
            return workbook;
        }

        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class WorksheetFunction
    {
        /// <summary>
        /// Counts the cells of a range that hold a value.
        /// </summary>
        public double CountA(object Arg1) => ((Range)Arg1).CountValues();
    }

    public class ProtectedViewWindows
    {
        internal List<ProtectedViewWindow> List { get; } = new List<ProtectedViewWindow>();

        public int Count => List.Count;
    }

    public class ProtectedViewWindow
    {
        public string SourceName { get; internal set; }
    }
}
