namespace OfficeApplication.MSExcel
{
    using System.Text;

    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// A cell position, row and column counted from 1, named in A1 style such as "C7".
    /// </summary>
    public class ExcelCell
    {
        public ExcelCell(int row, int column)
        {
            Row = row;
            Column = column;
        }

        /// <summary>
        /// Takes the position of the range's top-left cell, e.g. Excel's active cell.
        /// </summary>
        public ExcelCell(Range range) : this(range.Row, range.Column)
        {
        }

        public ExcelCell(ExcelCell cell) : this(cell.Row, cell.Column)
        {
        }

        public int Row { get; private set; }

        public int Column { get; private set; }

        /// <summary>
        /// Column letters then row number: column 1 is "A", 26 "Z", 27 "AA", so (7, 3) gives "C7".
        /// </summary>
        public string Name
        {
            get
            {
                var letters = new StringBuilder();
                for (int column = Column; column > 0; column = (column - 1) / 26)
                {
                    letters.Insert(0, (char)('A' + (column - 1) % 26));
                }

                return letters.ToString() + Row;
            }
        }

        /// <summary>
        /// Shifts this cell in place.
        /// </summary>
        public void Move(int cols, int rows)
        {
            Column += cols;
            Row += rows;
        }

        public ExcelCell Clone()
        {
            return new ExcelCell(this);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
