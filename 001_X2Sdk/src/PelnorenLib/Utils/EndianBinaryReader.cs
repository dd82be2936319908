/*
 * Wraps a BinaryReader and reads fixed-size numbers in three steps: ReadExactly takes the exact
 * byte count, ReadOrdered reverses those bytes when the requested order differs from the
 * machine's, and BitConverter converts them. Single bytes and raw arrays are passed straight
 * through.
 */
using System;
using System.IO;
using System.Text;

namespace PelnorenLib.Utils
{
    /// <summary>
    /// Reads message payloads in a fixed byte order: little-endian unless bigEndian is set.
    /// </summary>
    internal class EndianBinaryReader
    {
        private readonly BinaryReader reader;
        private readonly bool bigEndian;

        public EndianBinaryReader(BinaryReader reader, bool bigEndian)
        {
            this.reader = reader;
            this.bigEndian = bigEndian;
        }

        public long Length => reader.BaseStream.Length;

        public long Position => reader.BaseStream.Position;

        public byte ReadByte()
        {
            return reader.ReadByte();
        }

        public short ReadInt16()
        {
            return BitConverter.ToInt16(ReadOrdered(2), 0);
        }

        public ushort ReadUInt16()
        {
            return BitConverter.ToUInt16(ReadOrdered(2), 0);
        }

        public int ReadInt32()
        {
            return BitConverter.ToInt32(ReadOrdered(4), 0);
        }

        public uint ReadUInt32()
        {
            return BitConverter.ToUInt32(ReadOrdered(4), 0);
        }

        public float ReadSingle()
        {
            return BitConverter.ToSingle(ReadOrdered(4), 0);
        }

        public byte[] ReadBytes(int count)
        {
            // Unlike the typed reads, this returns fewer bytes than asked for at the end of the
            // stream instead of throwing.
            return reader.ReadBytes(count);
        }

        /// <summary>
        /// Reads a fixed field of the given byte count; the text ends at the first NUL character.
        /// </summary>
        public string ReadString(int bytes, Encoding encoding)
        {
            var text = encoding.GetString(ReadExactly(bytes));
            var end = text.IndexOf('\0');
            return end < 0 ? text : text.Substring(0, end);
        }

        private byte[] ReadOrdered(int count)
        {
            var data = ReadExactly(count);
            // The bytes are reversed only when the wanted order differs from the host's.
            // Little-endian data on a little-endian host is left as it is, but bytes 01 02 read as
            // big-endian are reversed there to 02 01 and give 0x0102.
            if (bigEndian == BitConverter.IsLittleEndian)
            {
                Array.Reverse(data);
            }
            return data;
        }

        private byte[] ReadExactly(int count)
        {
            // BinaryReader.ReadBytes returns a shorter array at the end of the stream, so a short
            // result is turned into an EndOfStreamException here; otherwise a truncated field
            // would reach BitConverter or the text decoder.
            var data = reader.ReadBytes(count);
            if (data.Length != count)
            {
                throw new EndOfStreamException($"{count} bytes wanted, {data.Length} left.");
            }
            return data;
        }
    }
}
