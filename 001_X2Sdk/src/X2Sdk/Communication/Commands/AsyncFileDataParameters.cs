/*
 * Inbound chunk of an async file; only deserialization is supported.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class AsyncFileDataParameters : ICommandParameters
    {
        public byte[] Data { get; set; }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            // Everything from the reader's position to the end is data, so the payload carries no
            // length field.
            var dataLength = reader.Length - reader.Position;

            this.Data = reader.ReadBytes((int)dataLength);
        }
    }
}
