/*
 * Sends a byte array to the device as one file. It makes a begin call with the id and total
 * length, then one data call per chunk of at most 52 bytes with that chunk's offset, then an end
 * call with the CRC-32 of the whole array.
 */
using System;
using R1Sdk.Commands;
using PelnorenLib.Utils;

namespace R1Sdk.Files
{
    internal class FileWriter
    {
        private const int MaxChunkSize = 52;
        private readonly R1Commands r1Commands;
        private readonly object lockObject = new object();

        public FileWriter(R1Commands r1Commands)
        {
            this.r1Commands = r1Commands;
        }

        public void WriteFile(ushort fileId, byte[] data)
        {
            this.r1Commands.WriteFileBegin(fileId, (uint)data.Length);
            // Example: 120 bytes go out as chunks at offsets 0, 52 and 104, sized 52, 52 and 16.
            // Empty data gives no data calls, only begin and end.
            for (uint offset = 0; offset < data.Length; offset += (uint)MaxChunkSize)
            {
                byte[] temp = new byte[Math.Min(data.Length - offset, MaxChunkSize)];
                Array.Copy(data, offset, temp, 0, temp.Length);
                this.r1Commands.WriteFileData(fileId, offset, temp);
            }

            uint crc = Crc32Calculator.CalculateCrc32(data);
            this.r1Commands.WriteFileEnd(fileId, crc);
        }
    }
}
