using System.Collections.Generic;

namespace R1Sdk.Models
{
    /// <summary>
    /// A read-only list view over a List of HistorySessionListItem; enumeration, Count and the
    /// indexer all pass straight through to the wrapped list.
    /// </summary>
    public class HistorySessionList : IReadOnlyList<HistorySessionListItem>
    {
        private readonly List<HistorySessionListItem> myHistorySessionListItems;

        public HistorySessionList(List<HistorySessionListItem> historySessionListItems)
        {
            // The list is kept by reference, not copied, so later changes by the caller show
            // through this view.
            myHistorySessionListItems = historySessionListItems;
        }

        public IEnumerator<HistorySessionListItem> GetEnumerator()
        {
            return myHistorySessionListItems.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count => myHistorySessionListItems.Count;

        /// <summary>
        /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the inner list.
        /// </summary>
        public HistorySessionListItem this[int index] => myHistorySessionListItems[index];
    }
}
