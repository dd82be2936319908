/*
 * Event data naming a workbook being closed. Only its name is carried; a null name is rejected at
 * construction, but an empty one is accepted.
 */
using System;

namespace OfficeApplication.MSExcel
{
    public class EventArgsWorkbookClose : EventArgs
    {
        public string WorkbookName { get; private set; }

        public EventArgsWorkbookClose(string closingWorkbookName)
        {
            if (closingWorkbookName == null)
            {
                throw new ArgumentNullException("closingWorkbookName");
            }

            WorkbookName = closingWorkbookName;
        }
    }
}
