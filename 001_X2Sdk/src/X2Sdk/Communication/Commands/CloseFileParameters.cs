/*
 * Outbound payload of the close-file command: the CRC-32 of the whole file, which FileWriter
 * computes, written as one unsigned 32-bit value; Deserialize throws.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class CloseFileParameters : ICommandParameters
    {
        public UInt32 Crc32 { get; set; }

        public CloseFileParameters(UInt32 crc32)
        {
            Crc32 = crc32;
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write(Crc32);
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }
    }
}
