/*
 * Builds the 6-byte payload that ends a file write: the 16-bit file id and a CRC32 value.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    internal class WriteFileEndParameters : ICommandParameters
    {
        public ushort FileId { get; set; }
        /// <summary>
        /// The checksum is used as given. This class does not compute it from the data that was
        /// sent.
        /// </summary>
        public UInt32 Crc32 { get; set; }

        public WriteFileEndParameters(ushort fileId, uint crc32)
        {
            FileId = fileId;
            Crc32 = crc32;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write(FileId);
            writer.Write(Crc32);
        }
    }
}
