/*
 * A get-only record of one session list entry: instrument id, string Id, start and end times,
 * first internal measurement id, measurement count and raw lid type byte. It also has a Date
 * derived from the start time.
 */
using System;

namespace R1Sdk.Models
{
    public class HistorySessionListItem
    {
        public HistorySessionListItem(uint idInInstrument, string id, DateTime sessionStartDateTime, DateTime sessionEndDateTime, uint instrumentInternalFirstMeasurementId,
                                        uint measurementCount, byte lidType)
        {
            IdInInstrument = idInInstrument;
            Id = id;
            SessionStartDateTime = sessionStartDateTime;
            SessionEndDateTime = sessionEndDateTime;
            InstrumentInternalFirstMeasurementId = instrumentInternalFirstMeasurementId;
            MeasurementCount = measurementCount;
            LidType = lidType;
        }

        /// <summary>
        /// Static and fixed at 21; nothing in this class computes it from the fields.
        /// </summary>
        public static int Size => 21;

        public uint IdInInstrument { get; }

        public string Id { get; }

        public DateTime SessionStartDateTime { get; }
        public DateTime SessionEndDateTime { get; }
        public uint InstrumentInternalFirstMeasurementId { get; }
        public uint MeasurementCount { get; }
        public byte LidType { get; }

        /// <summary>
        /// Drops the time of day, so a start at 14:30 gives 00:00 on the same day. The new value
        /// has DateTimeKind.Unspecified whatever the Kind of the start time.
        /// </summary>
        public DateTime Date => new DateTime(SessionStartDateTime.Year, SessionStartDateTime.Month, SessionStartDateTime.Day);
    }
}
