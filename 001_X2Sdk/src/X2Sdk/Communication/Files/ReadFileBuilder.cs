/*
 * Assembles one file from a stream of chunks and checks it at the end. OnStartOfFile clears the
 * buffer, records the expected length and starts a fresh CRC-32. OnFileData appends a chunk and
 * updates the CRC, and OnEndOfFile checks length and CRC and returns the bytes. hasStarted gates
 * the sequence: data or an end with no transfer running is logged and ignored.
 */
using System;
using NLog;
using System.IO;
using PelnorenLib.Utils;
using X2Sdk.Exceptions;

namespace X2Sdk.Communication.Files
{
    class ReadFileBuilder
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly MemoryStream fileMemoryStream;
        private readonly BinaryWriter fileBinaryWriter;

        private Crc32Calculator crc32Calculator;

        private bool hasStarted;
        private uint fileLength;

        private Guid id;

        /// <summary>
        /// Equals the bytes appended since the last start, because writes only append.
        /// </summary>
        public int BytesReceived { get { return (int)this.fileMemoryStream.Position; } }

        public ReadFileBuilder()
        {
            this.id = Guid.NewGuid();
            fileMemoryStream = new MemoryStream();
            fileBinaryWriter = new BinaryWriter(fileMemoryStream);
            hasStarted = false;
        }

        public void OnStartOfFile(uint lengthOfFile)
        {
            // Truncating to zero also resets the position, so the builder can be restarted.
            fileMemoryStream.SetLength(0);

            fileLength = lengthOfFile;
            hasStarted = true;
            crc32Calculator = new Crc32Calculator();
        }

        public void OnFileData(byte[] fileData)
        {
            try
            {
                if (!hasStarted)
                {
                    log.Debug("FileData received while no transfer is ongoing.");
                    return;
                }

                fileBinaryWriter.Write(fileData);
                crc32Calculator.UpdateCrc(fileData);
            }
            catch (Exception)
            {
                // A failed write or CRC update abandons the transfer, so later data and the end
                // are then ignored.
                hasStarted = false;
                throw;
            }
        }

        public byte[] OnEndOfFile(uint receivedCrc32)
        {
            if (!hasStarted)
            {
                log.Debug("EndOfFile received while no transfer is ongoing.");
                return null;
            }
            
            // Cleared before the checks, so a failed end still ends the transfer.
            hasStarted = false;

            // E.g. a length of 100 with 96 bytes received throws ReadError; extra bytes fail the
            // same way.
            if (fileLength != fileMemoryStream.Position)
            {
                throw new ReadFileException(
                    $"FileLength ({fileLength}) does not match bytes received ({fileMemoryStream.Position}).",
                    FileError.ReadError);
            }

            var fileData = fileMemoryStream.ToArray();

            var calculatedCrc32 = crc32Calculator.GetCrc();

            // A received CRC of 0 skips the check.
            if (receivedCrc32 != calculatedCrc32 && receivedCrc32 != 0)
            {
                throw new ReadFileException(
                    $"CRC mismatch (received CRC: {receivedCrc32:X}, calculated CRC: {calculatedCrc32:X}).",
                    FileError.CrcError);
            }

            return fileData;
        }
    }
}
