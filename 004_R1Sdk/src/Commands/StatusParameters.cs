/*
 * Decodes a status payload whose first byte is the lid type and wraps it in a Status model.
 */
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Models;

namespace R1Sdk.Commands
{
    internal class StatusParameters : ICommandParameters
    {
        public Status Status { get; set; }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new System.NotImplementedException();
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            // Only one byte is read. Any further bytes in the payload are left unread.
            LidType lidType = LidTypeHelper.Byte2LidType(reader.ReadByte());
            Status = new Status(lidType);
        }
    }
}
