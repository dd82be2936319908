/*
 * Contract for command payloads written to and read from endian-aware binary streams.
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
