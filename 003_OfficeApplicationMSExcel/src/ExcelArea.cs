/*
 * Describes a rectangular range by its start and stop cells and renders it as "start:stop" from
 * the cells' names. Both cells are required at construction. Move shifts them together, and
 * equality compares the cell objects by reference.
 */
using System;

namespace OfficeApplication.MSExcel
{
    public class ExcelArea
    {
        public ExcelCell StartCell { get; private set; }
        public ExcelCell StopCell { get; private set; }

        public string Name
        {
            get { return string.Format("{0}:{1}", StartCell.Name, StopCell.Name); }
        }

        public ExcelArea(ExcelCell startExcelCell, ExcelCell stopExcelCell)
        {
            Validate(startExcelCell, stopExcelCell);

            StartCell = startExcelCell;
            StopCell = stopExcelCell;
        }

        public void Move(int cols, int rows)
        {
            if (StartCell == null || StopCell == null)
            {
                return;
            }

            // The area moves the very cell objects passed to its constructor, so any other holder
            // of those cells sees the shift too.
            StartCell.Move(cols, rows);
            StopCell.Move(cols, rows);
        }

        static void Validate(ExcelCell startExcelCell, ExcelCell stopExcelCell)
        {
            if (startExcelCell == null)
            {
                throw new ArgumentNullException("startExcelCell");
            }

            if (stopExcelCell == null)
            {
                throw new ArgumentNullException("stopExcelCell");
            }
        }

        public override string ToString()
        {
            return string.Format("[{0}]", Name);
        }

        public override bool Equals(object another)
        {
            if (another == null || this.GetType() != another.GetType())
            {
                return false;
            }

            var comparedObject = another as ExcelArea;

            // Two areas are equal only when they share the same cell objects; separate cells at
            // the same position compare unequal.
            return ReferenceEquals(StartCell, comparedObject.StartCell) && ReferenceEquals(StopCell, comparedObject.StopCell);
        }

        public override int GetHashCode()
        {
            return StartCell.GetHashCode() + StopCell.GetHashCode();
        }
    }
}
