/*
 * Holds a lid type and two percentages for a CF preview request and writes them as a three-byte
 * payload.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Models;

namespace R1Sdk.Commands
{
    internal class CfPreviewParameters : ICommandParameters
    {
        public LidType LidType { get; set; }
        public byte GmCfPercent { get; set; }
        public byte SsCfPercent { get; set; }
        
        public CfPreviewParameters(LidType lidType, byte gmCfPercent, byte ssCfPercent)
        {
            LidType = lidType;
            GmCfPercent = gmCfPercent;
            SsCfPercent = ssCfPercent;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            // The field order here is the wire order: lid type first, then GM, then SS. The enum
            // is cast to a single byte.
            writer.Write((byte) LidType);
            writer.Write(GmCfPercent);
            writer.Write(SsCfPercent);
        }
    }
}
