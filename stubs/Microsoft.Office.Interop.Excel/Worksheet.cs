// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel): an in-memory worksheet
// that stores cell values and formats, column widths and hidden rows/columns.
namespace Microsoft.Office.Interop.Excel
{
    using System.Collections.Generic;

    /// <summary>
    /// The members of a worksheet; Worksheet is the object itself.
    /// </summary>
    public abstract class _Worksheet
    {
        internal const int MaxRows = 1048576;
        internal const int MaxColumns = 16384;
        internal const double StandardWidth = 8.43;
        internal const double StandardHeight = 15.0;

        private string name;

        internal _Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            this.name = name;
            Range = new RangeAccessor(this);
            ActiveCell = new Range(this, 1, 1, 1, 1);
        }

        internal Workbook Workbook { get; private set; }

        internal Dictionary<long, CellData> CellStore { get; } = new Dictionary<long, CellData>();

        internal Dictionary<int, double> ColumnWidths { get; } = new Dictionary<int, double>();

        internal HashSet<int> HiddenColumns { get; } = new HashSet<int>();

        internal HashSet<int> HiddenRows { get; } = new HashSet<int>();

        internal Range ActiveCell { get; set; }

        /// <summary>
        /// A sheet name is unique in its workbook, ignoring case.
        /// </summary>
        public string Name
        {
            get => name;
            set
            {
                if (!string.Equals(name, value, System.StringComparison.OrdinalIgnoreCase) && Workbook.ContainsSheetName(value))
                {
                    throw new System.Runtime.InteropServices.COMException("That name is already taken.");
                }

                name = value;
            }
        }

        /// <summary>
        /// 1-based position among all sheets of the workbook.
        /// </summary>
        public int Index => Workbook.SheetList.IndexOf(this) + 1;

        public object Parent => Workbook;

        /// <summary>
        /// Range["C7"], Range["A5:K5"] or Range["A5", "K5"].
        /// </summary>
        public RangeAccessor Range { get; }

        public Range Cells => new Range(this, 1, 1, MaxRows, MaxColumns);

        public Range Columns => new Range(this, 1, 1, MaxRows, MaxColumns, RangeItems.Columns);

        public Range Rows => new Range(this, 1, 1, MaxRows, MaxColumns, RangeItems.Rows);

        /// <summary>
        /// Makes this the workbook's active sheet, raising SheetDeactivate and SheetActivate.
        /// </summary>
        public void Activate() => Workbook.ActivateSheet(this);
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook workbook, string name) : base(workbook, name)
        {
        }
    }

    /// <summary>
    /// Gives Worksheet.Range its indexer form, since C# declares no indexed properties.
    /// </summary>
    public sealed class RangeAccessor
    {
        private readonly _Worksheet worksheet;

        internal RangeAccessor(_Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                Range first = Microsoft.Office.Interop.Excel.Range.Parse(worksheet, (string)Cell1);
                return Cell2 == null || Cell2 is System.Reflection.Missing
                    ? first
                    : first.Union(Microsoft.Office.Interop.Excel.Range.Parse(worksheet, (string)Cell2));
            }
        }
    }
}
