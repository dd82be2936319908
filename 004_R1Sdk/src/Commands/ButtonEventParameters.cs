/*
 * Decodes a one-byte button event payload into a ButtonId.
 */
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Models;

namespace R1Sdk.Commands
{
    internal class ButtonEventParameters : ICommandParameters
    {
        public ButtonId ButtonId { get; set; }
        
        public void Deserialize(EndianBinaryReader reader)
        {
            // The byte is cast straight to the enum, and a C# enum cast does not check the value,
            // so an unknown code comes through as an undefined ButtonId.
            ButtonId = (ButtonId) reader.ReadByte();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new System.NotImplementedException();
        }
    }
}
