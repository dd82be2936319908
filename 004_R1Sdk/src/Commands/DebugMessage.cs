/*
 * Reads a debug message payload as ASCII text.
 */
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using System.Text;
using System;

namespace R1Sdk.Commands
{
    internal class DebugMessage : ICommandParameters
    {
        public string Text {get; set; }

        public void Deserialize(EndianBinaryReader reader)
        {
            // Takes every byte from the current position to the end. For example, 12 bytes left
            // give a 12-character string.
            Text = reader.ReadString((int)reader.Length - (int)reader.Position, Encoding.ASCII);
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
