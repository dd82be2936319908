/*
 * Event data carrying the workbook wrapper an event concerns. The constructor rejects a null
 * wrapper, so handlers can read WorkbookWrapper without checking it.
 */
using System;

namespace OfficeApplication.MSExcel
{
    public class EventArgsWorkbook : EventArgs
    {
        public WorkbookWrapper WorkbookWrapper { get; private set; }

        public EventArgsWorkbook(WorkbookWrapper workbookWrapper)
        {
            if (workbookWrapper == null)
            {
                throw new ArgumentNullException("workbookWrapper");
            }

            this.WorkbookWrapper = workbookWrapper;
        }
    }
}
