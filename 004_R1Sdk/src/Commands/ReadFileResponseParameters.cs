/*
 * Decodes the start-of-file reply. A 16-bit value is read and discarded, then a uint length. The
 * all-ones value becomes a null FileLength, while any other value, such as 512, is kept.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    class ReadFileResponseParameters : ICommandParameters
    {
        const uint unknownLength = 0xffffffff;

        public uint? FileLength { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            reader.ReadInt16();

            uint len = reader.ReadUInt32();
            if (len != unknownLength)
                FileLength = len;
            else
                FileLength = null;
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
