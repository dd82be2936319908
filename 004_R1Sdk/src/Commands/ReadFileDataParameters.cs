/*
 * Decodes a file-data message: a uint position, then every byte left in the reader as Data. If six
 * bytes remain after the position, Data gets all six.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace R1Sdk.Commands
{
    class ReadFileDataParameters : ICommandParameters
    {
        public uint Position { get; set; }

        public byte[] Data { get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            Position = reader.ReadUInt32();
            int length = (int)(reader.Length - reader.Position);
            Data = reader.ReadBytes(length);
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
