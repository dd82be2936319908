using System;

namespace R1Sdk.Helpers
{
    /// <summary>
    /// The meter keeps time as a 32-bit count of seconds since 1970-01-01 UTC.
    /// </summary>
    internal static class DateTimeHelper
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime UInt32ToDateTime(uint seconds)
        {
            return Epoch.AddSeconds(seconds);
        }

        public static DateTime UInt32ToLocalDateTime(uint seconds)
        {
            return UInt32ToDateTime(seconds).ToLocalTime();
        }

        /// <summary>
        /// A local or unspecified value is taken as local time and converted to UTC first.
        /// </summary>
        public static uint DateTimeToUInt32(DateTime dateTime)
        {
            return (uint)(dateTime.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
