/*
 * Decodes one 34-byte measurement value report: measurement id, index, type, a skipped byte,
 * error, two unit codes, then the value as 8-byte scaled text and 16-byte unscaled text.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Files;

namespace R1Sdk.Commands
{
    internal class MeasurementValueReportParameters : ICommandParameters
    {
        public UInt32 MeasurementId { get; set; }
        public byte Index { get; set; }
        public byte MeasType { get; set; }
        public byte Error { get; set; }
        public byte ScaledUnit { get; set; }
        public byte UnscaledUnit { get; set; }
        public String ScaledValue { get; set; }
        public String UnscaledValue { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            MeasurementId = reader.ReadUInt32();
            Index = reader.ReadByte();
            MeasType = reader.ReadByte();
            reader.ReadByte();
            Error = reader.ReadByte();
            // Units are kept as raw byte codes and are not resolved to unit text here.
            ScaledUnit = reader.ReadByte();
            UnscaledUnit = reader.ReadByte();
            ScaledValue = reader.ReadString(8, FileManager.TextEncoding);
            UnscaledValue = reader.ReadString(16, FileManager.TextEncoding);
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
