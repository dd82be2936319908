using System;

namespace PelnorenLib.General
{
    /// <summary>
    /// One message: its 16-bit key, its payload (no frame header, no padding) and, from the unit,
    /// the status byte of its frame header (see MessageSocket).
    /// </summary>
    internal class Message
    {
        public ushort Key { get; private set; }

        public byte[] Data { get; private set; }

        public byte Status { get; private set; }

        public Message(ushort key, byte[] data, byte status = 0)
        {
            Key = key;
            Data = data ?? new byte[0];
            Status = status;
        }

        public override string ToString()
        {
            return $"0x{Key:X4} ({Data.Length} bytes)";
        }
    }
}
