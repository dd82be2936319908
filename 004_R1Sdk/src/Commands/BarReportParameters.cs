/*
 * Reads a bar report payload: a 16-bit value that is skipped, then percentage and peak as floats.
 * Writing throws NotSupportedException.
 */
using R1Sdk.Models;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using System;

namespace R1Sdk.Commands
{
    internal class BarReportParameters : ICommandParameters
    {
        public BarReport Report { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            reader.ReadUInt16(); // unused
            float percentage = reader.ReadSingle();
            float peak = reader.ReadSingle();

            // The error, saturated and alarm flags are not read from the payload and are always
            // false here.
            this.Report = new BarReport(false, false, false, percentage, peak);
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotSupportedException();
        }
    }
}
