/*
 * Writes two 16-bit values, Frequency then Increment, in that order. Reading throws
 * NotSupportedException.
 */
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using System;

namespace R1Sdk.Commands
{
    internal class TestAlarmSoundParameters : ICommandParameters
    {
        public ushort Frequency { get; set; }
        public ushort Increment { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotSupportedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            // Each ushort is written through Write(ushort), so the body is four bytes.
            writer.Write(this.Frequency);
            writer.Write(this.Increment);
        }
    }
}
