// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel): a rectangular range of
// an in-memory worksheet, addressed like "C7" or "A5:K5", reading and writing the sheet's cells.
namespace Microsoft.Office.Interop.Excel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    internal enum RangeItems
    {
        Cells,
        Columns,
        Rows,
    }

    internal sealed class CellData
    {
        internal static readonly CellData Empty = new CellData();

        public int Row, Column;
        public object Value;
        public object NumberFormat = "General";
        public object WrapText = false;
        public object Bold = false;
    }

    public class Range : IEnumerable
    {
        private static readonly Regex address = new Regex(@"^\$?([A-Z]{1,3})\$?(\d+)(?::\$?([A-Z]{1,3})\$?(\d+))?$", RegexOptions.IgnoreCase);

        private readonly _Worksheet sheet;
        private readonly int top, left, bottom, right;
        private readonly RangeItems items;

        internal Range(_Worksheet sheet, int row1, int column1, int row2, int column2, RangeItems items = RangeItems.Cells)
        {
            if (Math.Min(row1, row2) < 1 || Math.Min(column1, column2) < 1 ||
                Math.Max(row1, row2) > _Worksheet.MaxRows || Math.Max(column1, column2) > _Worksheet.MaxColumns)
            {
                throw new COMException("Exception from HRESULT: 0x800A03EC", -2146827284);
            }

            this.sheet = sheet;
            top = Math.Min(row1, row2);
            bottom = Math.Max(row1, row2);
            left = Math.Min(column1, column2);
            right = Math.Max(column1, column2);
            this.items = items;
        }

        public int Row => top;

        public int Column => left;

        /// <summary>
        /// The cell at a 1-based row and column counted from the range's top-left cell. Setting it
        /// sets that cell's value.
        /// </summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            get => CellAt(RowIndex, ColumnIndex);
            set => CellAt(RowIndex, ColumnIndex).Value2 = value;
        }

        public Range EntireRow => new Range(sheet, top, 1, bottom, _Worksheet.MaxColumns);

        public Range EntireColumn => new Range(sheet, 1, left, _Worksheet.MaxRows, right);

        public Range Columns => new Range(sheet, top, left, bottom, right, RangeItems.Columns);

        public Font Font => new Font(this);

        /// <summary>
        /// One cell gives its value, null when empty; more cells give a 1-based object[rows, columns].
        /// Setting an object[,] fills the cells from the top-left; any other value goes into every
        /// cell. Numbers are kept as double and dates as their OLE date number; null and "" empty the
        /// cell.
        /// </summary>
        public object Value2
        {
            get
            {
                if (top == bottom && left == right)
                {
                    return Read(top, left).Value;
                }

                var values = Array.CreateInstance(typeof(object), new[] { bottom - top + 1, right - left + 1 }, new[] { 1, 1 });
                foreach (CellData cell in sheet.CellStore.Values.Where(Contains))
                {
                    values.SetValue(cell.Value, cell.Row - top + 1, cell.Column - left + 1);
                }

                return values;
            }

            set
            {
                // Only a two-dimensional array is spread over the cells. A one-dimensional array
                // goes into every cell as one object here, while Excel lays it out along each row.
                if (value is Array array && array.Rank == 2)
                {
                    // Cells beyond the array's size keep their values here, whereas Excel fills
                    // them with #N/A.
                    int rows = Math.Min(array.GetLength(0), bottom - top + 1);
                    int columns = Math.Min(array.GetLength(1), right - left + 1);
                    for (int r = 0; r < rows; r++)
                    {
                        for (int c = 0; c < columns; c++)
                        {
                            Write(top + r, left + c).Value = StoredValue(array.GetValue(array.GetLowerBound(0) + r, array.GetLowerBound(1) + c));
                        }
                    }
                }
                else
                {
                    foreach (CellData cell in WriteAll())
                    {
                        cell.Value = StoredValue(value);
                    }
                }

                sheet.Workbook.RaiseSheetChange(sheet, this);
            }
        }

        /// <summary>
        /// Reading gives the format shared by all cells, or null when they differ.
        /// </summary>
        public object NumberFormat
        {
            get => Common(cell => cell.NumberFormat);
            set => SetAll(cell => cell.NumberFormat = value);
        }

        public object WrapText
        {
            get => Common(cell => cell.WrapText);
            set => SetAll(cell => cell.WrapText = value);
        }

        /// <summary>
        /// Whole columns hide their columns; any other range hides its rows.
        /// </summary>
        public dynamic Hidden
        {
            get => IsEntireColumns
                ? Enumerable.Range(left, right - left + 1).All(sheet.HiddenColumns.Contains)
                : Enumerable.Range(top, bottom - top + 1).All(sheet.HiddenRows.Contains);
            // Excel accepts Hidden only on whole rows or whole columns and throws otherwise; this
            // stub hides the rows of any other range.
            set
            {
                object hide = value;
                HashSet<int> hidden = IsEntireColumns ? sheet.HiddenColumns : sheet.HiddenRows;
                for (int i = IsEntireColumns ? left : top; i <= (IsEntireColumns ? right : bottom); i++)
                {
                    if ((bool)hide) hidden.Add(i); else hidden.Remove(i);
                }
            }
        }

        /// <summary>
        /// Width of the range's columns, in characters; null when they differ.
        /// </summary>
        public object ColumnWidth
        {
            get
            {
                var widths = Enumerable.Range(left, right - left + 1).Select(WidthOf).Distinct().ToList();
                return widths.Count == 1 ? (object)widths[0] : null;
            }

            set
            {
                for (int column = left; column <= right; column++)
                {
                    sheet.ColumnWidths[column] = Convert.ToDouble(value);
                }
            }
        }

        /// <summary>
        /// Rows all have the standard height, so the top is counted from the row number.
        /// </summary>
        public object Top => (top - 1) * _Worksheet.StandardHeight;

        /// <summary>
        /// Hidden rows report the standard height here, while Excel gives them a height of 0.
        /// </summary>
        public object RowHeight => _Worksheet.StandardHeight;

        public void ClearContents()
        {
            foreach (CellData cell in sheet.CellStore.Values.Where(Contains))
            {
                cell.Value = null;
            }

            sheet.Workbook.RaiseSheetChange(sheet, this);
        }

        /// <summary>
        /// The stand-in merges no cells, so there is nothing to split.
        /// </summary>
        public void UnMerge()
        {
        }

        /// <summary>
        /// Fits whole columns to their longest text; rows keep the standard height.
        /// </summary>
        public void AutoFit()
        {
            // Excel throws for a range that is neither whole rows nor whole columns, and it also
            // fits whole rows. This stub only fits whole columns and returns unchanged for
            // anything else. It sizes a column by character count, not by the width of the drawn
            // text.
            if (!IsEntireColumns)
            {
                return;
            }

            for (int column = left; column <= right; column++)
            {
                int longest = sheet.CellStore.Values.Where(cell => cell.Column == column && cell.Value != null)
                    .Select(cell => Convert.ToString(cell.Value).Length).DefaultIfEmpty(0).Max();
                sheet.ColumnWidths[column] = longest == 0 ? _Worksheet.StandardWidth : longest + 1;
            }
        }

        /// <summary>
        /// Selects the range, which makes its top-left cell the active cell; the sheet must be active.
        /// </summary>
        public object Select()
        {
            if (sheet.Workbook.ActiveSheet != sheet)
            {
                throw new COMException("Select method of Range class failed");
            }

            sheet.ActiveCell = new Range(sheet, top, left, top, left);
            return true;
        }

        /// <summary>
        /// Cells row by row, or the columns of Range.Columns and Worksheet.Columns, or the rows of
        /// Worksheet.Rows.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            for (int row = top; row <= (items == RangeItems.Columns ? top : bottom); row++)
            {
                for (int column = left; column <= (items == RangeItems.Rows ? left : right); column++)
                {
                    yield return items == RangeItems.Columns ? new Range(sheet, top, column, bottom, column)
                        : items == RangeItems.Rows ? new Range(sheet, row, left, row, right)
                        : new Range(sheet, row, column, row, column);
                }
            }
        }

        internal static Range Parse(_Worksheet sheet, string text)
        {
            // Only A1-style single cells and rectangles are read here. Names, several areas and
            // R1C1 text throw, though Excel accepts names and areas.
            Match match = address.Match(text ?? string.Empty);
            if (!match.Success)
            {
                throw new COMException("Exception from HRESULT: 0x800A03EC", -2146827284);
            }

            int row = int.Parse(match.Groups[2].Value), column = ColumnNumber(match.Groups[1].Value);
            return match.Groups[3].Success
                ? new Range(sheet, row, column, int.Parse(match.Groups[4].Value), ColumnNumber(match.Groups[3].Value))
                : new Range(sheet, row, column, row, column);
        }

        /// <summary>
        /// The smallest range holding both ranges.
        /// </summary>
        internal Range Union(Range other) =>
            new Range(sheet, Math.Min(top, other.top), Math.Min(left, other.left), Math.Max(bottom, other.bottom), Math.Max(right, other.right));

        internal int CountValues() => sheet.CellStore.Values.Count(cell => cell.Value != null && Contains(cell));

        internal object ReadBold() => Common(cell => cell.Bold);

        internal void WriteBold(object bold) => SetAll(cell => cell.Bold = bold);

        private bool IsEntireColumns => top == 1 && bottom == _Worksheet.MaxRows;

        private Range CellAt(object rowIndex, object columnIndex)
        {
            int row = top + Convert.ToInt32(rowIndex) - 1, column = left + Convert.ToInt32(columnIndex) - 1;
            return new Range(sheet, row, column, row, column);
        }

        private bool Contains(CellData cell) => cell.Row >= top && cell.Row <= bottom && cell.Column >= left && cell.Column <= right;

        private double WidthOf(int column) => sheet.ColumnWidths.TryGetValue(column, out double width) ? width : _Worksheet.StandardWidth;

        private CellData Read(int row, int column) =>
            sheet.CellStore.TryGetValue(Key(row, column), out CellData cell) ? cell : CellData.Empty;

        private CellData Write(int row, int column)
        {
            if (!sheet.CellStore.TryGetValue(Key(row, column), out CellData cell))
            {
                cell = new CellData { Row = row, Column = column };
                sheet.CellStore.Add(Key(row, column), cell);
            }

            return cell;
        }

        private IEnumerable<CellData> WriteAll()
        {
            for (int row = top; row <= bottom; row++)
            {
                for (int column = left; column <= right; column++)
                {
                    yield return Write(row, column);
                }
            }
        }

        private void SetAll(Action<CellData> set)
        {
            foreach (CellData cell in WriteAll())
            {
                set(cell);
            }
        }

        private object Common(Func<CellData, object> read)
        {
            object first = read(Read(top, left));
            for (int row = top; row <= bottom; row++)
            {
                for (int column = left; column <= right; column++)
                {
                    if (!Equals(read(Read(row, column)), first))
                    {
                        return null;
                    }
                }
            }

            return first;
        }

        private static long Key(int row, int column) => ((long)row << 14) | (uint)(column - 1);

        private static int ColumnNumber(string letters) =>
            letters.ToUpperInvariant().Aggregate(0, (number, letter) => number * 26 + letter - 'A' + 1);

        private static object StoredValue(object value)
        {
            switch (value)
            {
                case null:
                case string text when text.Length == 0:
                    return null;
                case DateTime date:
                    return date.ToOADate();
                case decimal _:
                case float _:
                case int _:
                case long _:
                case short _:
                    return Convert.ToDouble(value);
                // Text is kept as given here, whereas Excel turns a numeric string into a number
                // and enters text starting with "=" as a formula, giving its result.
                default:
                    return value;
            }
        }
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range)
        {
            this.range = range;
        }

        public object Bold
        {
            get => range.ReadBold();
            set => range.WriteBold(value);
        }
    }
}
