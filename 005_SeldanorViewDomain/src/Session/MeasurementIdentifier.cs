namespace Seldanor.View.Domain.Session
{
    /// <summary>
    /// This class representing a composite key for identifying measurements that
    /// are unique by measurement number within a session
    /// </summary>
    public sealed class MeasurementIdentifier
    {
        /// <summary>
        /// The measurement ID within the session
        /// </summary>
        public string MeasurementId { get; set; }

        /// <summary>
        /// The session identifier for the session
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Creates an instance of MeasurementIdentifier
        /// </summary>
        /// <param name="sessionId">The session identifier for the session</param>
        /// <param name="measurementId">The unique identifier for the measurement within the session</param>
        public MeasurementIdentifier(string sessionId, string measurementId)
        {
            // Both parts are stored as given, with no null or format check, so a key may hold a
            // null session or measurement ID.
            SessionId = sessionId;
            MeasurementId = measurementId;
        }
    }
}
