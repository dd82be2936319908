/*
 * Builds a 4-byte payload that sets CF state for one lid type: the lid type, an enable byte, then
 * the GM and SS percentages.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Helpers;
using R1Sdk.Models;

namespace R1Sdk.Commands
{
    internal class SetCfParameters : ICommandParameters
    {
        public bool EnableCf { get; set; }
        public LidType LidType { get; set; }
        public byte GmPercent { get; set; }
        public byte SsPercent { get; set; }
        
        public SetCfParameters(bool enableCf, LidType lidType, byte gmPercent, byte ssPercent)
        {
            EnableCf = enableCf;
            LidType = lidType;
            GmPercent = gmPercent;
            SsPercent = ssPercent;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            // The bool is sent as byte 1 for true and 0 for false.
            byte enableCf = EnableCf? (byte) 1: (byte) 0;
            // The wire order puts the lid type before the enable byte, which is the reverse of the
            // constructor's argument order, so keep this order when editing.
            writer.Write((byte) LidType);
            writer.Write(enableCf);
            writer.Write(GmPercent);
            writer.Write(SsPercent);
        }
    }
}
