/*
 * Inbound end-of-file payload of an async file: one unsigned 32-bit CRC, which AsyncFileHandler
 * passes to ReadFileBuilder; serializing throws NotImplementedException.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class AsyncEndOfFileParameters : ICommandParameters
    {
        public uint Crc32 { get; set; }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            this.Crc32 = reader.ReadUInt32();
        }
    }
}
