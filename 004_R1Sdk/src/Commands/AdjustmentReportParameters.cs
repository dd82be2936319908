/*
 * Turns a device response into an AdjustmentReport by reading one float of adjusted counts and
 * then four more floats. Serialize throws NotSupportedException, so this type is only ever read.
 */
using R1Sdk.Models;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using System;

namespace R1Sdk.Commands
{
    internal class AdjustmentReportParameters : ICommandParameters
    {
        public AdjustmentReport Report { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            float adjustedCounts = reader.ReadSingle();

            // The four floats are read in order, so index 0 is the first float after the adjusted
            // counts.
            float[] meanDiodeLsb = new[] {
                reader.ReadSingle(),
                reader.ReadSingle(),
                reader.ReadSingle(),
                reader.ReadSingle()
            };

            this.Report = new AdjustmentReport(adjustedCounts, meanDiodeLsb);
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotSupportedException();
        }
    }
}
