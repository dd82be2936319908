/*
 * Decodes a lid-changed notification from one byte, which LidTypeHelper turns into a LidType.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Files;
using R1Sdk.Models;

namespace R1Sdk.Commands
{
    internal class LidChangedParameters : ICommandParameters
    {
        public LidType LidType { get; set; }
        
        public void Deserialize(EndianBinaryReader reader)
        {
            LidType = LidTypeHelper.Byte2LidType(reader.ReadByte());
        }
        
        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
