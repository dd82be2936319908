/*
 * Decodes the answer to a setting request, 9 bytes in all: a status byte, the 16-bit group and id,
 * and the value as a float.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Settings;

namespace R1Sdk.Commands
{
    internal class GetSettingResponseParameters : ICommandParameters
    {
        public SettingGroup Group { get; set; }
        public ushort Id { get; set; }
        public float Data { get; set; }
        
        public void Deserialize(EndianBinaryReader reader)
        {
            // The status is read but not kept, so callers see only the group, id and value.
            reader.ReadByte(); // status
            Group = (SettingGroup) reader.ReadUInt16();
            Id = reader.ReadUInt16();
            Data = reader.ReadSingle();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            throw new NotImplementedException();
        }
    }
}
