/*
 * Inbound start-of-file payload: only a 32-bit file length, which ReadFileBuilder later compares
 * with the bytes received.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class StartOfFileParameters : ICommandParameters
    {
        public uint FileLength { get; set; }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            this.FileLength = reader.ReadUInt32();
        }
    }
}
