/*
 * Keeps HistorySession objects by string key in a Hashtable. Update overwrites an entry,
 * AddIfNotExist fills only missing keys from a list item, and Clear empties the cache.
 */
using System.Collections;

namespace R1Sdk.Models
{
    internal class HistorySessionCache
    {
        private readonly Hashtable cache = new Hashtable();

        internal HistorySession GetSession(string id)
        {
            var session = this.cache[id] as HistorySession;

            if (session == null)
                return null;

            // Sessions ending before the start of 1971 stay stored but read back as null, the same
            // as a missing key.
            if (session.SessionEndDateTime < new System.DateTime(1971, 1, 1))
                return null;

            return session;
        }

        internal void Update(string id, HistorySession session)
        {
            this.cache[id] = session;
        }

        internal void AddIfNotExist(string id, HistorySessionListItem historySessionListItem)
        {
            // Existing entries, including ones hidden by that date check, are never replaced here;
            // only Update changes them.
            if (this.cache.Contains(id))
            {
                return;
            }

            this.cache[id] = new HistorySession(historySessionListItem);
        }

        internal void Clear()
        {
            this.cache.Clear();
        }
    }
}
