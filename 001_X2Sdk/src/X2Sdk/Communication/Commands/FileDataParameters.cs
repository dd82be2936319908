/*
 * Inbound chunk of a requested read; only deserialization is supported.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class FileDataParameters : ICommandParameters
    {
        public byte[] Data { get; set; }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            // The chunk is the whole remainder of the payload, with no length field.
            var dataLength = reader.Length - reader.Position;
            this.Data = reader.ReadBytes((int)dataLength);
        }
    }
}
