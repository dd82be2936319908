/*
 * Writes a single SimpleFirmwareTest value cast to a 32-bit unsigned integer. The type is
 * write-only, and Deserialize throws NotSupportedException.
 */
using R1Sdk.Models;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using System;

namespace R1Sdk.Commands
{
    internal class SimpleFirmwareTestParameters : ICommandParameters
    {
        public SimpleFirmwareTest Test { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotSupportedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write((uint)Test);
        }
    }
}
