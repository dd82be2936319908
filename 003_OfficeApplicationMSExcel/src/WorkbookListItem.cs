/*
 * Ties a WorkbookWrapper to a ListItem entry and hands it back typed, so callers need no cast.
 */
using System.Linq.Expressions;

namespace OfficeApplication.MSExcel
{
    public class WorkbookListItem : ListItem
    {
        #region Constructors

        public WorkbookListItem(WorkbookWrapper wrapper) : base(wrapper)
        {

        }

        #endregion

        public new WorkbookWrapper Wrapper
        {
            get { return (WorkbookWrapper)base.Wrapper; }
        }
    }
}
