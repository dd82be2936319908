namespace PelnorenLib.Utils
{
    /// <summary>
    /// Standard CRC-32 (reflected polynomial 0xEDB88320, initial value and final xor 0xFFFFFFFF)
    /// over whole files, fed in pieces with UpdateCrc or at once with CalculateCrc32.
    /// </summary>
    internal class Crc32Calculator
    {
        private static readonly uint[] table = CreateTable();

        private uint crc = 0xFFFFFFFF;

        public void UpdateCrc(byte[] data)
        {
            foreach (var b in data)
            {
                crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
        }

        public uint GetCrc()
        {
            return crc ^ 0xFFFFFFFF;
        }

        public static uint CalculateCrc32(byte[] data)
        {
            var calculator = new Crc32Calculator();
            calculator.UpdateCrc(data);
            return calculator.GetCrc();
        }

        private static uint[] CreateTable()
        {
            var result = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                var value = i;
                for (var bit = 0; bit < 8; bit++)
                {
                    value = (value & 1) != 0 ? 0xEDB88320 ^ (value >> 1) : value >> 1;
                }
                result[i] = value;
            }
            return result;
        }
    }
}
