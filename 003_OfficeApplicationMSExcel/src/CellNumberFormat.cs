/*
 * Writes one nullable decimal into a worksheet cell, placed at an offset from a base ExcelCell.
 * Before writing the value it sets the cell's number format so the number of decimal places
 * matches the value's text. WriteData repeats the whole format-and-write step whenever Excel's COM
 * interface throws, until a time limit runs out. It runs under US culture so that GetNumberFormat
 * can find the decimal point when it splits the text.
 */
namespace OfficeApplication.MSExcel
{
    using System;

    using Microsoft.Office.Interop.Excel;

    public class CellNumberFormat : ICellDataFormat
    {
        private readonly int columnOffset;
        private readonly int rowOffset;
        private readonly decimal? data;

        public int Column
        {
            // The position is the base cell plus the offset: a base column of 3 with an offset of
            // 2 writes to column 5. Cell is settable, so the target follows any later
            // reassignment.
            get { return Cell.Column + this.columnOffset; }
        }

        public int Row
        {
            get { return Cell.Row + this.rowOffset; }
        }

        public decimal? Data
        {
            get { return this.data; }
        }

        public ExcelCell Cell { get; set; }

        public CellNumberFormat(ExcelCell cell, int columnOffset, int rowOffset, decimal? data)
        {
            Cell = cell;
            this.columnOffset = columnOffset;
            this.rowOffset = rowOffset;
            this.data = data;
        }

        public void WriteData(Worksheet worksheet, int retryTimeLimit)
        {
            // US culture makes ToString use "." as the decimal separator, which GetNumberFormat
            // splits on.
            using (new ThreadCultureWrapper(ThreadCultureWrapper.UsCulture))
            {
                // The start time is taken once, so retryTimeLimit (in milliseconds) bounds the
                // total time across all attempts rather than each attempt.
                DateTime startTime = DateTime.UtcNow;
                while (true)
                {
                    try
                    {
                        // When Data is null, Nullable<decimal>.ToString() gives an empty string,
                        // so the format becomes "0" and an empty string is written.
                        string value = Data.ToString();
                        string cellFormat = GetNumberFormat(value);

                        ((Range)worksheet.Cells[Row, Column]).NumberFormat = cellFormat;

                        worksheet.Cells[Row, Column] = value;
                        break;
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        // A COM error inside the limit starts another attempt at once, with no
                        // delay. Once the limit has passed, the exception is rethrown with its
                        // stack kept.
                        if (DateTime.UtcNow.Subtract(startTime).TotalMilliseconds > retryTimeLimit)
                        {
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a format with one zero per digit after the point: "12.345" gives "0.000" and "7"
        /// gives "0".
        /// </summary>
        private static string GetNumberFormat(string value)
        {
            var cellFormat = "0";
            if (value.Contains("."))
            {
                cellFormat += ".";
                var splitValue = value.Split(".".ToCharArray());
                for (var i = 0; i < splitValue[1].Length; i++)
                {
                    cellFormat += "0";
                }
            }

            return cellFormat;
        }

        public override string ToString()
        {
            return string.Format("cell:{0} col,row:({1},{2}) offset:({3},{4}) data:{5} ", Cell, Column, Row, this.columnOffset, this.rowOffset, this.data);
        }
    }
}
