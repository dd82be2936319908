/*
 * Rebuilds a file that arrives in pieces. OnStartOfFile clears the buffer, creates a new CRC and
 * records an optional expected length. Each OnFileData must start exactly at the byte count
 * received so far; its bytes are appended and fed to the CRC. OnEndOfFile checks length and CRC
 * and returns the bytes. These calls must come in that order.
 */
using System;
using System.IO;
using R1Sdk.Commands;
using R1Sdk.Communication.Files;
using R1Sdk.Exceptions;
using PelnorenLib.Utils;

namespace R1Sdk.Files
{
    internal class ReadFileBuilder
    {
        private readonly MemoryStream fileMemoryStream;
        private readonly BinaryWriter fileBinaryWriter;
        private Crc32Calculator crc32Calculator;
        private bool hasStarted;
        /// <summary>
        /// Null means no length was given, so OnEndOfFile skips the length check.
        /// </summary>
        private uint? fileLength;

        public int BytesReceived => (int)this.fileMemoryStream.Position;

        public ReadFileBuilder()
        {
            this.fileMemoryStream = new MemoryStream();
            this.fileBinaryWriter = new BinaryWriter(this.fileMemoryStream);
            this.hasStarted = false;
        }

        public void OnStartOfFile(uint? lengthOfFile)
        {
            // SetLength(0) on a MemoryStream also moves Position back to 0, which BytesReceived
            // relies on.
            this.fileMemoryStream.SetLength(0);
            this.fileLength = lengthOfFile;
            this.hasStarted = true;
            this.crc32Calculator = new Crc32Calculator();
        }

        public void OnFileData(ReadFileDataParameters data)
        {
            // This check runs before the started check and outside the try, so a gap or repeat
            // throws without ending the transfer. Example: after 52 bytes, a chunk at position 104
            // throws.
            if (this.BytesReceived != data.Position)
            {
                throw new ReadFileException($"Missing file data, expected {this.BytesReceived} but currently at {data.Position}.", FileError.Unknown);
            }

            byte[] fileData = data.Data;
            try
            {
                if (!this.hasStarted)
                {
                    throw new ReadFileException("FileData received while no transfer is ongoing.", FileError.Unknown);
                }
                this.fileBinaryWriter.Write(fileData);
                this.crc32Calculator.UpdateCrc(fileData);
            }
            catch (Exception)
            {
                // A failure inside the try, including data before any start, clears hasStarted, so
                // later data and end calls are rejected until a new start.
                this.hasStarted = false;
                throw;
            }
        }

        public byte[] OnEndOfFile(uint receivedCrc32)
        {
            if (!this.hasStarted)
            {
                throw new ReadFileException("No StartOfFile before EndOfFile.", FileError.Unknown);
            }

            // It is cleared before the checks, so a failed length or CRC check still ends the
            // transfer.
            this.hasStarted = false;

            if (this.fileLength != null && this.fileLength != this.fileMemoryStream.Position)
            {
                throw new ReadFileException($"FileLength ({this.fileLength}) does not match bytes received ({this.fileMemoryStream.Position}).", FileError.ReadError);
            }

            byte[] data = this.fileMemoryStream.ToArray();
            uint calculatedCrc32 = this.crc32Calculator.GetCrc();

            // A received value of 0xdeadbeef is accepted without comparing it to the calculated
            // CRC.
            if (receivedCrc32 != calculatedCrc32 && receivedCrc32 != 0xdeadbeef)
            {
                throw new ReadFileException($"CRC mismatch (received CRC: {receivedCrc32:X}, calculated CRC: {calculatedCrc32:X}).", FileError.CrcError);
            }

            return data;
        }
    }
}
