/*
 * Describes one recorded session by its instrument id, string Id, lid type, start and end times,
 * first internal measurement id and measurement count. Measurement ids are derived rather than
 * stored. InternalMeasurementIdEnumerator yields consecutive numbers from the first id.
 * MeasurementIdEnumerator turns each number into a string id, and AllMeasurementIds builds that
 * list once and caches it.
 */
using System;
using System.Collections.Generic;
using R1Sdk.Helpers;

namespace R1Sdk.Models
{
    public class HistorySession
    {
        /// <summary>
        /// This is null until AllMeasurementIds is first read. After that, the same list instance
        /// is returned, so a caller's changes to it persist.
        /// </summary>
        private List<string> myMeasurementIds;

        public uint IdInInstrument { get; }

        public string Id { get; }

        public LidType LidType { get; }

        public DateTime SessionStartDateTime { get; }

        public DateTime SessionEndDateTime { get; }

        public uint InstrumentInternalFirstMeasurementId { get; }

        public uint MeasurementCount { get; }

        public List<string> AllMeasurementIds
        {
            get
            {
                if (myMeasurementIds != null)
                    return myMeasurementIds;

                myMeasurementIds = new List<string>();
                foreach (var measurementId in MeasurementIdEnumerator())
                {
                    myMeasurementIds.Add(measurementId);
                }

                return myMeasurementIds;
            }
        }

        public HistorySession(uint idInInstrument, string id, uint instrumentInternalFirstMeasurementId, uint nrOfMeasurements,
            LidType lidType, DateTime sessionStartDateTime, DateTime sessionEndDateTime)
        {
            IdInInstrument = idInInstrument;
            Id = id;
            InstrumentInternalFirstMeasurementId = instrumentInternalFirstMeasurementId;
            LidType = lidType;
            SessionStartDateTime = sessionStartDateTime;
            SessionEndDateTime = sessionEndDateTime;
            MeasurementCount = nrOfMeasurements;

        }

        /// <summary>
        /// The raw lid type byte is mapped by LidTypeHelper, so values above 2 give Other.
        /// </summary>
        internal HistorySession(HistorySessionListItem historySessionListItem) : this(
            historySessionListItem.IdInInstrument, historySessionListItem.Id, historySessionListItem.InstrumentInternalFirstMeasurementId,
            historySessionListItem.MeasurementCount, LidTypeHelper.Byte2LidType(historySessionListItem.LidType), historySessionListItem.SessionStartDateTime,
            historySessionListItem.SessionEndDateTime)
        {
        }

        /// <summary>
        /// Example: first id 100 and count 3 yield 100, 101, 102; a count of 0 yields nothing.
        /// Under the default unchecked context the uint wraps past its maximum to 0 without error.
        /// </summary>
        public IEnumerable<uint> InternalMeasurementIdEnumerator()
        {
            uint i = InstrumentInternalFirstMeasurementId;
            uint count = 0;
            while (count < MeasurementCount)
            {
                yield return i;
                i++;
                count++;
            }
        }

        public IEnumerable<string> MeasurementIdEnumerator()
        {
            uint i = InstrumentInternalFirstMeasurementId;
            uint count = 0;
            while (count < MeasurementCount)
            {
                // Each id combines the internal number with the serial number and time parsed from
                // this session's Id, so all ids of one session share those two parts. Nothing runs
                // until the sequence is iterated.
                yield return UniqueIdHelper.CreateId(i, UniqueIdHelper.ParseIdToSerialNumber(this.Id), UniqueIdHelper.ParseIdToTime(this.Id));
                i++;
                count++;
            }
        }

        /// <summary>
        /// Two sessions are equal only if all seven stored fields match; the cached measurement
        /// list is not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is HistorySession x))
                return false;
            var x1 = x.IdInInstrument == IdInInstrument;
            var x2 = x.Id == Id;
            var x3 = x.LidType == LidType;
            var x4 = x.SessionStartDateTime == SessionStartDateTime;
            var x5 = x.SessionEndDateTime == SessionEndDateTime;
            var x6 = x.InstrumentInternalFirstMeasurementId == InstrumentInternalFirstMeasurementId;
            var x7 = x.MeasurementCount == MeasurementCount;
            return x1 && x2 && x3 && x4 && x5 && x6 && x7;
        }

        /// <summary>
        /// The hash uses only Id, and equal sessions always share Id, so the hash stays consistent
        /// with Equals. A null Id throws here.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
