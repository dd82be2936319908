/*
 * Holds one setting value, addressed by group and id, and reads or writes it as an 8-byte payload:
 * a 16-bit group, a 16-bit id and a float.
 */
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Settings;

namespace R1Sdk.Commands
{
    internal class SetSettingParameters : ICommandParameters
    {
        public SettingGroup Group { get; set; }
        public ushort Id { get; set; }
        public float Data { get; set; }
        
        public SetSettingParameters(SettingGroup group, ushort id, float data)
        {
            Group = group;
            Id = id;
            Data = data;
        }

        /// <summary>
        /// Lets a subclass create an empty instance, which Deserialize then fills.
        /// </summary>
        protected SetSettingParameters()
        {
        }

        public void Deserialize(EndianBinaryReader reader)
        {
            // This uses the same layout as Serialize with no leading status byte, unlike
            // GetSettingResponseParameters.
            Group = (SettingGroup) reader.ReadUInt16();
            Id = reader.ReadUInt16();
            Data = reader.ReadSingle();
        }

        public void Serialize(EndianBinaryWriter writer)
        {
            writer.Write((ushort) Group);
            writer.Write(Id);
            writer.Write(Data);
        }
    }
}
