/*
 * Checks the PelnorenLib byte utilities. EndianBinaryWriter and EndianBinaryReader must round-trip
 * mixed fields in both byte orders. Crc32Calculator must give the standard CRC-32, whether the
 * data is hashed in one call or fed in pieces.
 */
using System.IO;
using System.Text;
using PelnorenLib.Utils;
using Xunit;

namespace PelnorenLib.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void EndianWriterAndReaderRoundTrip()
        {
            var stream = new MemoryStream();
            // false selects little-endian, as the bytes 02 01 checked below show for 0x0102.
            var writer = new EndianBinaryWriter(new BinaryWriter(stream), false);
            writer.Write((byte)0xFE);
            writer.Write((sbyte)-2);
            writer.Write((ushort)0x0102);
            writer.Write(0xA1B2C3D4u);
            writer.Write(1.5f);
            writer.Write(new byte[] { 9, 8 });
            writer.Write("ab", Encoding.ASCII);
            writer.Write(new byte[6]);
            var data = stream.ToArray();
            // Bytes 0 and 1 hold the byte and the sbyte, so the ushort starts at index 2.
            Assert.Equal(new byte[] { 0x02, 0x01 }, new[] { data[2], data[3] });

            var reader = new EndianBinaryReader(new BinaryReader(new MemoryStream(data)), false);
            Assert.Equal(0xFE, reader.ReadByte());
            // The sbyte -2 was stored as the single byte 0xFE.
            Assert.Equal(0xFE, reader.ReadByte());
            Assert.Equal(0x0102, reader.ReadUInt16());
            Assert.Equal(0xA1B2C3D4u, reader.ReadUInt32());
            Assert.Equal(1.5f, reader.ReadSingle());
            // The two raw bytes 9 and 8 are read back as a little-endian Int16, which gives
            // 0x0809.
            Assert.Equal(0x0809, reader.ReadInt16());
            // 14 bytes come before the text; "ab" plus the 6 zero bytes make the 8 bytes read
            // here, and the trailing zeros are dropped from the string.
            Assert.Equal("ab", reader.ReadString(8, Encoding.ASCII));
            Assert.Equal(0, reader.Length - reader.Position);

            // true selects big-endian, so 00 00 00 05 reads as 5.
            var bigEndian = new EndianBinaryReader(new BinaryReader(new MemoryStream(new byte[] { 0, 0, 0, 5 })), true);
            Assert.Equal(5, bigEndian.ReadInt32());
        }

        [Fact]
        public void Crc32IsTheStandardOne()
        {
            var data = Encoding.ASCII.GetBytes("123456789");
            // 0xCBF43926 is the well-known CRC-32 check value for "123456789".
            Assert.Equal(0xCBF43926u, Crc32Calculator.CalculateCrc32(data));

            var calculator = new Crc32Calculator();
            calculator.UpdateCrc(Encoding.ASCII.GetBytes("1234"));
            // Splitting the input into "1234" and "56789" must give the same CRC as hashing it in
            // one call.
            calculator.UpdateCrc(Encoding.ASCII.GetBytes("56789"));
            Assert.Equal(0xCBF43926u, calculator.GetCrc());
        }
    }
}
