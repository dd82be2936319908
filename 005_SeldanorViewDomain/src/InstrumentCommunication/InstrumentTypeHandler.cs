/*
 * Classifies an instrument as X2, R1, Other or NotAvailable, from a session, from a display name
 * or from a measurement detector key. The session lookup prefers the attached controller and
 * otherwise checks detector keys against two fixed key lists.
 */
using System.Collections.Generic;
using System.Linq;
using R1Sdk.Models;
using Seldanor.View.Domain.Session;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public static class InstrumentTypeHandler
    {
        /// <summary>
        /// Detector keys that count as X2. Contains compares them exactly and case-sensitively.
        /// </summary>
        private static readonly List<string> x2Keys = new List<string>
        {
            "BaseUnit",          
            "Ct",
            "Dent",
            "Light",
            "Mam",
            "Mas",
            "Rf",
            "RfMas",
            "MamMas",
            "Survey",
            "Volt"
        };
        /// <summary>
        /// The R1 keys are the LidType member names as ToString spells them.
        /// </summary>
        private static readonly List<string> r1Keys = new List<string>
        {
            LidType.None.ToString(),
            LidType.lead.ToString(),
            LidType.titanium.ToString()
        };

        /// <summary>
        /// Gets instrument type from session
        /// </summary>
        public static InstrumentType GetSessionInstrumentType(ISessionController sessionController)
        {
            var measurement = sessionController.Session.Measurements.FirstOrDefault();
            // Only the first measurement decides NotAvailable: the result is NotAvailable when
            // there are no measurements or the first one is Progressed.
            if (measurement == null || measurement.Type == Session.MeasurementType.Progressed)
            {
                return InstrumentType.NotAvailable;
            }

            if (sessionController.InstrumentController != null)
            {
                // An attached controller overrides any detector key.
                return sessionController.InstrumentController.InstrumentType;
            }

            // The first measurement whose key maps to X2 or R1 decides. For example, keys Foo and
            // then Ct give Other and then X2, so the result is X2.
            foreach (var currentMeasurement in sessionController.Session.Measurements)
            {
                var instrumentType = GetInstrumentTypeFromDetectorKey(currentMeasurement.DetectorKey);
                if (instrumentType != InstrumentType.NotAvailable && instrumentType != InstrumentType.Other)
                {
                    return instrumentType;
                }
            }
            return InstrumentType.Other;
        }

        /// <summary>
        /// Gets InstrumentType from name
        /// </summary>
        public static InstrumentType GetInstrumentTypeFromName(string name)
        {
            // The name must not be null. The X2 prefixes are checked before the R1 prefix, and any
            // other name gives Other.
            if (name.StartsWith(X2Constants.X2BaseUnitDisplayIdStart) || name.StartsWith("X2"))
            {
                return InstrumentType.X2;
            }
            if (name.StartsWith("452"))
            {
                return InstrumentType.R1;
            }
            return InstrumentType.Other;
        }

        /// <summary>
        /// Gets InstrumentType from Key 
        /// </summary>
        public static InstrumentType GetInstrumentTypeFromDetectorKey(string detectorKey)
        {
            // The X2 list is checked first. A key in neither list, including null, gives Other.
            if (x2Keys.Contains(detectorKey))
            {
                return InstrumentType.X2;
            }
            if (r1Keys.Contains(detectorKey))
            {
                return InstrumentType.R1;
            }
            return InstrumentType.Other;
        }
    }
}
