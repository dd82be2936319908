/*
 * Describes the session a measurement belongs to: a session id, an index and a start time, all
 * fixed after construction. Equality needs all three to match. The hash uses the id alone, which
 * is enough because equal instances share it.
 */
using System;

namespace X2Sdk.Models
{
    public class BaseUnitContext
    {
        public string SessionId { get; private set; }

        public uint SessionIndex { get; private set; }

        public DateTime SessionStartDate { get; private set; }

        /// <summary>
        /// A null id is refused here, which keeps the id-based GetHashCode from throwing. Index and
        /// start date are value types and need no check.
        /// </summary>
        internal BaseUnitContext(string sessionId, uint sessionIndex, DateTime sessionStartDate)
        {
            if (sessionId == null)
            {
                throw new System.ArgumentNullException("sessionId");
            }

            SessionId = sessionId;
            SessionIndex = sessionIndex;
            SessionStartDate = sessionStartDate;
        }

        public override bool Equals(object obj)
        {
            var baseUnitContext = obj as BaseUnitContext;
            if (baseUnitContext == null)
            {
                return false;
            }

            var sessionIdEq = baseUnitContext.SessionId == SessionId;
            var sessionIndexEq = baseUnitContext.SessionIndex == SessionIndex;
            var sessionStartDateEq = baseUnitContext.SessionStartDate.Equals(SessionStartDate);
            return sessionIdEq && sessionIndexEq && sessionStartDateEq;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return SessionId.GetHashCode();
            }
        }
    }
}
