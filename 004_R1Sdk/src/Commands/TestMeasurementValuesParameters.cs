/*
 * Writes a count of 3 as a uint, followed by three floats in this order: DoseRate, Dose,
 * MeanEnergy. Reading is not supported.
 */
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using System;

namespace R1Sdk.Commands
{
    internal class TestMeasurementValuesParameters : ICommandParameters
    {
        public float DoseRate { get; set; }
        public float Dose { get; set; }
        public float MeanEnergy { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotSupportedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            // The count is fixed at 3 and must match the floats written below; adding a value
            // means changing both.
            writer.Write(3u); // Number in following array
            writer.Write(this.DoseRate);
            writer.Write(this.Dose);
            writer.Write(this.MeanEnergy);
        }
    }
}
