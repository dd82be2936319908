/*
 * Workbook event data that also records the workbook's earlier name. The base constructor runs
 * first, so a null wrapper throws before nameBefore is checked.
 */
using System;

namespace OfficeApplication.MSExcel
{
    public class EventArgsWorkbookRename : EventArgsWorkbook
    {
        public string NameBefore { get; private set; }

        public EventArgsWorkbookRename(WorkbookWrapper workbookWrapper, string nameBefore)
            : base(workbookWrapper)
        {
            if (nameBefore == null)
            {
                throw new ArgumentNullException("nameBefore");
            }

            NameBefore = nameBefore;
        }
    }
}
