/*
 * Inbound reply to GetVersion: one unsigned 32-bit protocol version; serializing throws
 * NotImplementedException.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class VersionParameters : ICommandParameters
    {
        public UInt32 ProtocolVersion { get; set; }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            this.ProtocolVersion = reader.ReadUInt32();
        }
    }
}
