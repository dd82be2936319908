/*
 * Decodes the production info response into read-only properties, 21 bytes in all: a status byte,
 * two 32-bit adjustment values and six 16-bit board revisions.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    internal class GetProductionInfoParameters : ICommandParameters
    {
        public byte Status { get; private set; }
        public uint AdjustmentCrc { get; private set; }
        public uint AdjustmentTime { get; private set; }
        public ushort MainPcbRevMajor { get; private set; }
        public ushort MainPcbRevMinor { get; private set; }
        public ushort SensorPcbRevMajor { get; private set; }
        public ushort SensorPcbRevMinor { get; private set; }
        public ushort HvPcbRevMajor { get; private set; }
        public ushort HvPcbRevMinor { get; private set; }
        
        public void Deserialize(EndianBinaryReader reader)
        {
            // Unlike the identity and firmware responses, the leading byte here is kept as Status
            // instead of being skipped.
            Status = reader.ReadByte();
            AdjustmentCrc = reader.ReadUInt32();
            AdjustmentTime = reader.ReadUInt32();
            // The six revisions come in the same order that SetHardwareRevisionsParameters writes
            // them: main, then sensor, then HV, with major before minor for each board.
            MainPcbRevMajor = reader.ReadUInt16();
            MainPcbRevMinor = reader.ReadUInt16();
            SensorPcbRevMajor = reader.ReadUInt16();
            SensorPcbRevMinor = reader.ReadUInt16();
            HvPcbRevMajor = reader.ReadUInt16();
            HvPcbRevMinor = reader.ReadUInt16();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
