using System;

namespace PelnorenLib.General
{
    /// <summary>
    /// One message: its 16-bit key and its payload (no frame header, no padding).
    /// </summary>
    internal class Message
    {
        public ushort Key { get; private set; }

        public byte[] Data { get; private set; }

        public Message(ushort key, byte[] data)
        {
            Key = key;
            Data = data ?? new byte[0];
        }

        public override string ToString()
        {
            return $"0x{Key:X4} ({Data.Length} bytes)";
        }
    }
}
