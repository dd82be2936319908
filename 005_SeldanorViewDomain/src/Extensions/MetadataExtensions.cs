using System.Collections.Generic;
using Seldanor.View.Domain.Session;

namespace Seldanor.View.Domain.Extensions
{
    /// <summary>
    /// Lookups on measurement metadata used by the spreadsheet export.
    /// </summary>
    public static class MetadataExtensions
    {
        /// <summary>
        /// The calibration factor stored under cfKey, or null if missing or not a number.
        /// </summary>
        public static decimal? GetCalibrationFactorValue(this IList<Metadata> data, string cfKey)
        {
            return R1MeasurementParser.GetCalibrationFactorValue(data, cfKey);
        }
    }
}
