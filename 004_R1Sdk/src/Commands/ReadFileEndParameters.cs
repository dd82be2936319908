/*
 * Decodes the end-of-file message in a fixed order: an ErrorCode byte, one byte read and
 * discarded, then the uint CRC32.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    using R1Sdk.Models;

    class ReadFileEndParameters : ICommandParameters
    {
        public ErrorCode ErrorCode { get; set; }

        public uint Crc32 { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            ErrorCode = (ErrorCode)reader.ReadByte();
            reader.ReadByte();
            Crc32 = reader.ReadUInt32();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
