/*
 * Holds one column of chart data with its header. The header sits at the given row and column, and
 * the values fill the rows directly below it. Cell positions are fixed at construction from the
 * array length, while the Range properties look up the wrapped worksheet on every read.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeApplication.MSExcel
{
    public class ChartBuilderData<T>
    {
        readonly T[] values;
        readonly WorksheetWrapper worksheet;

        public ChartBuilderData(WorksheetWrapper worksheet, string columnHeader, int row, int column, T[] values)
        {
            ColumnHeader = columnHeader;
            HeaderCell = new ExcelCell(row, column);
            DataColumnStart = new ExcelCell(row + 1, column);
            // With row 2 and three values, the header is row 2 and the data spans rows 3 to 5. An
            // empty array puts the end row at the header row, above the start.
            DataColumnEnd = new ExcelCell(row + values.Length, column);
            
            this.values = values;

            this.worksheet = worksheet;
        }

        public string ColumnHeader { get; private set; }

        public IList<T> DataColumn {
            get
            {
                // Each read returns a new list, so changes to it leave the stored array untouched,
                // whereas Values returns the array itself.
                IList<T> result = new List<T>();
                foreach (var value in Values)
                {
                    result.Add(value);
                }
                return result;
            } 
        }

        public ExcelCell HeaderCell { get; private set; }
        public ExcelCell DataColumnStart { get; private set; }
        public ExcelCell DataColumnEnd { get; private set; }
        public Range HeaderRange
        {
            get { return worksheet.Worksheet.Range[HeaderCell.Name]; }
        }
        public Range DataColumnRange
        {
            get { return worksheet.Worksheet.Range[DataColumnStart.Name, DataColumnEnd.Name]; }
        }
        public T[] Values {
            get
            {
                return values;
            }
        }
    }
}
