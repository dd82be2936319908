// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel): an in-memory workbook
// holding worksheets and chart sheets in order, raising the workbook events the project listens to.
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// The members of a workbook; Workbook is the object itself.
    /// </summary>
    public abstract class _Workbook
    {
        internal _Workbook(Application application, string name)
        {
            Application = application;
            Name = name;
        }

        internal Application Application { get; }

        public string Name { get; internal set; }

        /// <summary>
        /// Every sheet, worksheets and chart sheets, in tab order.
        /// </summary>
        public Sheets Sheets => new Sheets((Workbook)this, null);

        public Sheets Worksheets => new Sheets((Workbook)this, typeof(Worksheet));

        public Sheets Charts => new Sheets((Workbook)this, typeof(Chart));

        public object ActiveSheet { get; internal set; }

        internal List<object> SheetList { get; } = new List<object>();

        public event WorkbookEvents_SheetActivateEventHandler SheetActivate;
        public event WorkbookEvents_SheetDeactivateEventHandler SheetDeactivate;
        public event WorkbookEvents_NewSheetEventHandler NewSheet;
        public event WorkbookEvents_SheetChangeEventHandler SheetChange;

        /// <summary>
        /// Makes this the application's active workbook and raises WorkbookActivate.
        /// </summary>
        public void Activate()
        {
            Application.ActiveWorkbook = (Workbook)this;
            Application.RaiseWorkbookActivate((Workbook)this);
        }

        internal void ActivateSheet(object sheet)
        {
            object previous = ActiveSheet;
            ActiveSheet = sheet;
            if (previous != null && previous != sheet)
            {
                SheetDeactivate?.Invoke(previous);
            }

            SheetActivate?.Invoke(sheet);
        }

        internal void RaiseNewSheet(object sheet) => NewSheet?.Invoke(sheet);

        internal void RaiseSheetChange(object sheet, Range target) => SheetChange?.Invoke(sheet, target);

        internal bool ContainsSheetName(string name) =>
            SheetList.Any(sheet => string.Equals(SheetName(sheet), name, StringComparison.OrdinalIgnoreCase));

        internal static string SheetName(object sheet) => (sheet as _Worksheet)?.Name ?? ((_Chart)sheet).Name;
    }

    public class Workbook : _Workbook
    {
        /// <summary>
        /// A new workbook holds one empty worksheet, "Sheet1", which is active.
        /// </summary>
        internal Workbook(Application application, string name) : base(application, name)
        {
            ActiveSheet = Worksheets.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value);
        }
    }

    /// <summary>
    /// A view over a workbook's sheets: all of them, or only worksheets or chart sheets.
    /// </summary>
    public class Sheets : IEnumerable
    {
        private readonly Workbook workbook;
        private readonly Type sheetType;

        internal Sheets(Workbook workbook, Type sheetType)
        {
            this.workbook = workbook;
            this.sheetType = sheetType;
        }

        public int Count => Items.Count;

        /// <summary>
        /// Index is a 1-based position in this view.
        /// </summary>
        public object this[object Index] => Items[Convert.ToInt32(Index) - 1];

        private List<object> Items =>
            workbook.SheetList.Where(sheet => sheetType == null || sheetType.IsInstanceOfType(sheet)).ToList();

        /// <summary>
        /// Adds Count new sheets (default 1) before Before, after After, or else before the active
        /// sheet. Type xlChart gives chart sheets; a Charts view gives them by default. Each new
        /// sheet becomes active and raises NewSheet; the last one is returned.
        /// </summary>
        public dynamic Add(object Before, object After, object Count, object Type)
        {
            bool chart = IsGiven(Type) ? Convert.ToInt32(Type) == (int)XlSheetType.xlChart : sheetType == typeof(Chart);
            object added = null;
            for (int i = 0; i < (IsGiven(Count) ? Convert.ToInt32(Count) : 1); i++)
            {
                int position = IsGiven(Before) ? workbook.SheetList.IndexOf(Before)
                    : IsGiven(After) ? workbook.SheetList.IndexOf(After) + 1
                    : Math.Max(0, workbook.SheetList.IndexOf(workbook.ActiveSheet));
                added = chart ? (object)new Chart(workbook, NewName("Chart")) : new Worksheet(workbook, NewName("Sheet"));
                workbook.SheetList.Insert(position, added);
                workbook.ActiveSheet = added;
                workbook.RaiseNewSheet(added);
            }

            return added;
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();

        private string NewName(string prefix)
        {
            int number = 1;
            while (workbook.ContainsSheetName(prefix + number))
            {
                number++;
            }

            return prefix + number;
        }

        private static bool IsGiven(object argument) => argument != null && !(argument is Missing);
    }
}
