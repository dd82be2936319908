/*
 * Carries the identity of a measurement session (its id, index and start date) as values set once
 * by the constructor and afterwards only read through getters.
 */
using System;
namespace Seldanor.View.Domain.Session
{
    public sealed class MeasurementContext
    {
        private readonly string sessionId;
        private readonly string sessionIndex;
        private readonly DateTime sessionStartDate;

        public string SessionId
        {
            get { return sessionId; }
        }

        public string SessionIndex {
            get { return sessionIndex; }
        }

        public DateTime SessionStartDate
        {
            get {  return sessionStartDate; }
        }
        
        /// <summary>
        /// Arguments are stored as given, with no null or range check.
        /// </summary>
        public MeasurementContext(string sessionId, string sessionIndex, DateTime sessionStartDate)
        {
            this.sessionId = sessionId;
            this.sessionIndex = sessionIndex;
            this.sessionStartDate = sessionStartDate;
        }
    }
}
