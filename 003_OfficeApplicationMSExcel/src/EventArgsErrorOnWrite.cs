/*
 * Event data raised when a write meets merged cells or existing data. A handler can cancel the
 * write, ask to overwrite the row, or move the start cell.
 */
namespace OfficeApplication.MSExcel
{
    using System;

    public class EventArgsErrorOnWrite : EventArgs
    {
        ExcelCell startCell;

        public bool Cancel { get; set; }
        public bool MergedCells { get; private set; }
        public bool DataExists { get; private set; }
        public bool OverwriteRow { get; set; }
        public bool CellPositionChanged { get; private set; }

        public ExcelCell StartCell
        {
            get { return this.startCell; }
            set
            {
                // The start cell can be moved only when one of the two conflicts was reported.
                // Otherwise the assignment is silently ignored and CellPositionChanged stays
                // false.
                if (!this.DataExists && !this.MergedCells)
                {
                    return;
                }

                CellPositionChanged = true;
                startCell = value;
            }
        }

        public EventArgsErrorOnWrite(ExcelCell cell, bool mergedCells, bool dataExists)
        {
            this.MergedCells = mergedCells;
            this.DataExists = dataExists;
            this.startCell = cell;
        }
    }
}
