using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Excel;

// ReSharper disable once CheckNamespace
namespace OfficeApplication.MSExcel
{
    /// <inheritdoc />
    public class CellDataFormat : ICellDataFormat
    {
        /// <summary>
        /// Added to Cell.Column on every read, so a cell in column 3 with offset 2 gives column 5.
        /// </summary>
        private readonly int columnOffset;

        private readonly int rowOffset;

        private readonly string data;

        /// <summary>
        /// Gets the column.
        /// </summary>
        /// <value>
        /// The column.
        /// </value>
        public int Column => Cell.Column + this.columnOffset;

        /// <summary>
        /// Gets the row.
        /// </summary>
        /// <value>
        /// The row.
        /// </value>
        public int Row => Cell.Row + this.rowOffset;

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public string Data => this.data;

        /// <inheritdoc />
        public ExcelCell Cell { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CellDataFormat"/> class.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="columnOffset">The column.</param>
        /// <param name="rowOffset">The row.</param>
        /// <param name="data">The data.</param>
        public CellDataFormat(
            ExcelCell cell,
            int columnOffset,
            int rowOffset,
            string data)
        {
            this.Cell = cell;
            this.columnOffset = columnOffset;
            this.rowOffset = rowOffset;
            this.data = data;
        }

        /// <summary>
        /// Writes the data.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="retryTimeLimit">The retry time limit.</param>
        public void WriteData(
            Worksheet worksheet,
            int retryTimeLimit)
        {
            // Disposing restores the previous culture on both return and throw.
            using (new ThreadCultureWrapper(ThreadCultureWrapper.UsCulture))
            {
                var now = DateTime.UtcNow;
                while (true)
                {
                    try
                    {
                        // Only COMException is retried; other exceptions leave at once. Row and
                        // Column are read again from Cell on each attempt.
                        worksheet.Cells[this.Row, this.Column] = this.Data;
                        return;
                    }
                    catch (COMException)
                    {
                        // Elapsed time counts from before the first attempt, and retries run back
                        // to back with no delay. With a limit of zero or less, the first failure
                        // that shows any elapsed time is rethrown.
                        if (DateTime.UtcNow.Subtract(now).TotalMilliseconds > retryTimeLimit)
                        {
                            // Rethrowing this way keeps the original COM error and stack.
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Column and Row read Cell, so this throws if Cell is null.
            return $"cell:{this.Cell} col,row:({this.Column},{this.Row}) offset:({this.columnOffset},{this.rowOffset}) data:{this.data} ";
        }
    }
}
