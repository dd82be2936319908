/*
 * Decodes a diode report into a DiodeReport. The payload is a 10-byte header (measurement id,
 * time, fine time, status and a reserved byte), then four 32-bit integers, a 16-bit proof time and
 * a float wait time, 32 bytes in all.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Models;

namespace R1Sdk.Commands
{
    internal class DiodeReportParameters : ICommandParameters
    {
        public DiodeReport Report { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            ushort measurementId = reader.ReadUInt16();
            uint time = reader.ReadUInt32();
            ushort fineTime = reader.ReadUInt16();
            byte status = reader.ReadByte();
            reader.ReadByte(); // Ignore reserved byte

            // This block runs from offset 10 to 32: four Int32 values (16 bytes), one UInt16 (2
            // bytes) and one Single (4 bytes).
            int diodeSensitivity = reader.ReadInt32();
            int diodeThreshold = reader.ReadInt32();
            int lightTightThreshold = reader.ReadInt32();
            int abandonThreshold = reader.ReadInt32();
            ushort lightTightProofTime = reader.ReadUInt16();
            float lightTightWaitTime = reader.ReadSingle();

            Report = new DiodeReport(measurementId, time, fineTime, status, diodeSensitivity, diodeThreshold, lightTightThreshold, abandonThreshold, lightTightProofTime, lightTightWaitTime);
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
