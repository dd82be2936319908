/*
 * Holds summary data for one recorded session: sensor key and name, start and stop times, and the
 * identifiers of its measurements.
 */
using System;
using System.Collections.Generic;
namespace Seldanor.View.Domain.Session
{
    public class SimpleSession
    {
        public string Id { get; set; }
        public string SensorKey { get; set; }
        public string SensorName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime StopDate { get; set; }
        public List<MeasurementIdentifier> MeasurementIds { get; set; }
        /// <summary>
        /// Zero when the list is null.
        /// </summary>
        public int NrOfMeasurements => MeasurementIds?.Count ?? 0;
    }
}
