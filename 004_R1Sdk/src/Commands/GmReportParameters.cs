/*
 * Decodes a GM report: the same 10-byte header as the diode report, followed by 16-bit samples
 * that fill the rest of the payload.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Models;

namespace R1Sdk.Commands
{
    internal class GmReportParameters : ICommandParameters
    {
        public GmReport Report { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            ushort measurementId = reader.ReadUInt16();
            uint time = reader.ReadUInt32();
            ushort fineTime = reader.ReadUInt16();
            byte status = reader.ReadByte();
            reader.ReadByte(); // Ignore reserved byte

            // The sample count comes from the bytes left. For example, a 30-byte payload leaves 20
            // after the header, which gives 10 samples. An odd trailing byte is not read.
            int valueCount = (int) (reader.Length - reader.Position) / 2;
            ushort[] data = new ushort[valueCount];
            for (int i = 0; i < valueCount; i++)
            {
                data[i] = reader.ReadUInt16();
            }

            Report = new GmReport(measurementId, time, fineTime, status, data);
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
