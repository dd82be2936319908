/*
 * Builds a 12-byte payload of six 16-bit revision numbers for the main, sensor and HV boards.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    internal class SetHardwareRevisionsParameters : ICommandParameters
    {
        public ushort MainPcbRevMajor { get; set; }
        public ushort MainPcbRevMinor { get; set; }
        public ushort SensorPcbRevMajor { get; set; }
        public ushort SensorPcbRevMinor { get; set; }
        public ushort HvPcbRevMajor { get; set; }
        public ushort HvPcbRevMinor { get; set; }
        
        /// <summary>
        /// The arguments are taken in the same order they are written, with major before minor for
        /// each board.
        /// </summary>
        public SetHardwareRevisionsParameters(ushort mainPcbRevMajor,
            ushort mainPcbRevMinor,
            ushort sensorPcbRevMajor,
            ushort sensorPcbRevMinor,
            ushort hvPcbRevMajor,
            ushort hvPcbRevMinor)
        {
            MainPcbRevMajor = mainPcbRevMajor;
            MainPcbRevMinor = mainPcbRevMinor;
            SensorPcbRevMajor = sensorPcbRevMajor;
            SensorPcbRevMinor = sensorPcbRevMinor;
            HvPcbRevMajor = hvPcbRevMajor;
            HvPcbRevMinor = hvPcbRevMinor;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            // This order matches the revision fields that GetProductionInfoParameters reads after
            // its status, CRC and time fields. Keep the two in step when changing either one.
            writer.Write(MainPcbRevMajor);
            writer.Write(MainPcbRevMinor);
            writer.Write(SensorPcbRevMajor);
            writer.Write(SensorPcbRevMinor);
            writer.Write(HvPcbRevMajor);
            writer.Write(HvPcbRevMinor);
        }
    }
}
