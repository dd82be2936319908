/*
 * A command payload that writes itself through EndianBinaryWriter and reads itself through
 * EndianBinaryReader.
 */
using PelnorenLib.Utils;

namespace PelnorenLib.Hid
{
    interface ICommandParameters
    {
        void Serialize(EndianBinaryWriter writer);
        void Deserialize(EndianBinaryReader reader);
    }
}
