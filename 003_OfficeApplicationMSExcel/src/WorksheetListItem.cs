/*
 * Ties a wrapper to a ListItem entry and hands it back typed as a WorksheetWrapper.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeApplication.MSExcel
{
    public class WorksheetListItem : ListItem
    {
        #region Constructors

        public WorksheetListItem(IListItemWrapper wrapper) : base(wrapper)
        {

        }

        #endregion

        public new WorksheetWrapper Wrapper
        {
            // This explicit cast throws InvalidCastException if base.Wrapper is not a
            // WorksheetWrapper.
            get { return (WorksheetWrapper)base.Wrapper; }
        }
    }
}
