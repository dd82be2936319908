/*
 * Builds a 2-byte payload that names the setting group to store.
 */
using System;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Settings;

namespace R1Sdk.Commands
{
    internal class StoreSettingsParameters : ICommandParameters
    {
        public SettingGroup Group { get; set; }
        
        public StoreSettingsParameters(SettingGroup group)
        {
            Group = group;
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            throw new NotImplementedException();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            // The group is narrowed to 16 bits, the same width the other setting payloads use for
            // groups.
            writer.Write((ushort) Group);
        }
    }
}
