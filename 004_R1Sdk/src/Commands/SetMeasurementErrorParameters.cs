/*
 * Writes a zero reserved uint, then the MeasurementError cast to uint, so the enum's numeric value
 * goes on the wire. Reading throws.
 */
using R1Sdk.Models;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using System;

namespace R1Sdk.Commands
{
    internal class SetMeasurementErrorParameters : ICommandParameters
    {
        public MeasurementError Error { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotSupportedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            // This word must come first; without it the error code would land in the first slot.
            writer.Write(0u); // Reserved
            writer.Write((uint)this.Error);
        }
    }
}
