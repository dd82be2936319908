using System;
using System.IO;
using System.Text;

namespace PelnorenLib.Utils
{
    /// <summary>
    /// Writes message payloads in a fixed byte order: little-endian unless bigEndian is set.
    /// </summary>
    internal class EndianBinaryWriter
    {
        private readonly BinaryWriter writer;
        private readonly bool bigEndian;

        public EndianBinaryWriter(BinaryWriter writer, bool bigEndian)
        {
            this.writer = writer;
            this.bigEndian = bigEndian;
        }

        public void Write(byte value)
        {
            writer.Write(value);
        }

        public void Write(sbyte value)
        {
            writer.Write(value);
        }

        public void Write(ushort value)
        {
            WriteOrdered(BitConverter.GetBytes(value));
        }

        public void Write(uint value)
        {
            WriteOrdered(BitConverter.GetBytes(value));
        }

        public void Write(float value)
        {
            WriteOrdered(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Raw bytes, no length prefix.
        /// </summary>
        public void Write(byte[] data)
        {
            writer.Write(data);
        }

        /// <summary>
        /// The encoded text, no length prefix and no terminator.
        /// </summary>
        public void Write(string text, Encoding encoding)
        {
            writer.Write(encoding.GetBytes(text));
        }

        private void WriteOrdered(byte[] data)
        {
            if (bigEndian == BitConverter.IsLittleEndian)
            {
                Array.Reverse(data);
            }
            writer.Write(data);
        }
    }
}
