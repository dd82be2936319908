/*
 * A get-only record of a session's internal id, start and end times, first internal measurement
 * id, measurement count and raw lid type byte. Unlike HistorySessionListItem it has no string Id,
 * and unlike HistorySession its lid type is not mapped to the LidType enum.
 */
using System;

namespace R1Sdk.Models
{
    /// <summary>
    /// With no access modifier, the class is internal to its assembly.
    /// </summary>
    class HistorySessionFile
    {
        public HistorySessionFile(uint instrumentInternalSessionId, DateTime sessionStartDateTime, DateTime sessionEndDateTime, uint instrumentInternalFirstMeasurementId, uint measurementCount, byte lidType)
        {
            InstrumentInternalSessionId = instrumentInternalSessionId;
            SessionStartDateTime = sessionStartDateTime;
            SessionEndDateTime = sessionEndDateTime;
            InstrumentInternalFirstMeasurementId = instrumentInternalFirstMeasurementId;
            MeasurementCount = measurementCount;
            LidType = lidType;
        }

        public uint InstrumentInternalSessionId { get; }

        public DateTime SessionStartDateTime { get; }

        public DateTime SessionEndDateTime { get; }

        public uint InstrumentInternalFirstMeasurementId { get; }

        public uint MeasurementCount { get; }

        public byte LidType { get; }
    }
}
