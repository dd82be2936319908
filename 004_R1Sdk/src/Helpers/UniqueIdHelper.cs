using System;
using System.Globalization;

namespace R1Sdk.Helpers
{
    /// <summary>
    /// Ids of sessions and measurements that stay unique across meters and history resets. The
    /// text is "serial-time-number": the meter's serial number, the session start as the meter's
    /// 32-bit time, and the session or measurement number in the meter, for example
    /// "1234-1700000000-17". Each part parses back.
    /// </summary>
    public static class UniqueIdHelper
    {
        private const char Separator = '-';

        public static string CreateId(uint nrInInstrument, string serialNumber, DateTime time)
        {
            return string.Join(Separator.ToString(), serialNumber, DateTimeHelper.DateTimeToUInt32(time).ToString(CultureInfo.InvariantCulture),
                nrInInstrument.ToString(CultureInfo.InvariantCulture));
        }

        public static string ParseIdToSerialNumber(string id)
        {
            return id.Split(Separator)[0];
        }

        public static DateTime ParseIdToTime(string id)
        {
            return DateTimeHelper.UInt32ToDateTime(uint.Parse(id.Split(Separator)[1], CultureInfo.InvariantCulture));
        }

        public static uint ParseIdToSessionOrMeasurementNrInInstrument(string id)
        {
            return uint.Parse(id.Split(Separator)[2], CultureInfo.InvariantCulture);
        }
    }
}
