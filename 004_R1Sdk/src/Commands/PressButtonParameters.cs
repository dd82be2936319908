/*
 * Builds a two-byte payload that names a button and a press type.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Models;

namespace R1Sdk.Commands
{
    internal class PressButtonParameters : ICommandParameters
    {
        public ButtonId Id { get; set; }
        public ButtonPressType PressType { get; set; }
        
        public PressButtonParameters(ButtonId id, ButtonPressType pressType)
        {
            Id = id;
            PressType = pressType;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            // Each enum is cast to a single byte, with the button first and the press type second.
            // This matches the one-byte button id that ButtonEventParameters reads.
            writer.Write((byte) Id);
            writer.Write((byte) PressType);
        }
    }
}
