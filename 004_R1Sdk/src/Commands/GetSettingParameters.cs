/*
 * Builds a request for one setting, addressed by group and id.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Settings;

namespace R1Sdk.Commands
{
    internal class GetSettingParameters : ICommandParameters
    {
        public SettingGroup Group { get; set; }
        public ushort Id { get; set; }
        
        public GetSettingParameters(SettingGroup group, ushort id)
        {
            Group = group;
            Id = id;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            // The group is narrowed to 16 bits and sent first, then the id, giving a 4-byte
            // payload. GetSettingResponseParameters reads the same pair after its status byte.
            writer.Write((ushort) Group);
            writer.Write(Id);
        }
    }
}
