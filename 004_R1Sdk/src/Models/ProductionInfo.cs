/*
 * Turns raw production values into a record. The top bit of the status byte becomes CfIsAvailable,
 * the raw time goes through DateTimeHelper.UInt32ToLocalDateTime, and the CRC and the six board
 * revision numbers are stored unchanged.
 */
using System;

namespace R1Sdk.Models
{
    public class ProductionInfo
    {
        /// <summary>
        /// Only bit 7 of status is read; the other seven bits are ignored.
        /// </summary>
        private const byte cfIsAvailableBit = 0b1000_0000;

        public bool CfIsAvailable { get; }
        public uint AdjustmentCrc { get; }
        public DateTime AdjustmentTime { get; }
        public ushort MainPcbRevMajor { get; }
        public ushort MainPcbRevMinor { get; }
        public ushort SensorPcbRevMajor { get; }
        public ushort SensorPcbRevMinor { get; }
        public ushort HvPcbRevMajor { get; }
        public ushort HvPcbRevMinor { get; }

        public ProductionInfo(byte status,
                                uint adjustmentCrc,
                                uint adjustmentTime,
                                ushort mainPcbRevMajor,
                                ushort mainPcbRevMinor,
                                ushort sensorPcbRevMajor,
                                ushort sensorPcbRevMinor,
                                ushort hvPcbRevMajor,
                                ushort hvPcbRevMinor)
        {
            // Example: status 0x80 or 0xC3 gives true, and 0x7F gives false.
            CfIsAvailable = (status & cfIsAvailableBit) != 0;
            AdjustmentCrc = adjustmentCrc;
            // The converted value is fixed at construction, and the raw uint is not kept.
            AdjustmentTime = Helpers.DateTimeHelper.UInt32ToLocalDateTime(adjustmentTime);
            MainPcbRevMajor = mainPcbRevMajor;
            MainPcbRevMinor = mainPcbRevMinor;
            SensorPcbRevMajor = sensorPcbRevMajor;
            SensorPcbRevMinor = sensorPcbRevMinor;
            HvPcbRevMajor = hvPcbRevMajor;
            HvPcbRevMinor = hvPcbRevMinor;
        }
    }
}
