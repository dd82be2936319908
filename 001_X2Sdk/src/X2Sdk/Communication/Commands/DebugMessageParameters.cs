/*
 * Inbound payload decoded as one UTF-8 string taken from the reader's current position to the end;
 * serializing throws NotImplementedException.
 */
using System;
using System.Text;
using PelnorenLib.Hid;
using PelnorenLib.Utils;

namespace X2Sdk.Communication.Commands
{
    class DebugMessageParameters : ICommandParameters
    {
        public string MessageString { get; set; }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            var length = reader.Length - reader.Position;
            var bytes = reader.ReadBytes((int)length);

            this.MessageString = Encoding.UTF8.GetString(bytes);
        }
    }
}
