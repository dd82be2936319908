using System;
using HidLib;
using NLog;
using X2Sdk.Communication.Commands;

namespace X2Sdk.Communication.Files
{
    /// <summary>
    /// Writes a file in three steps: open with the length, stream the data in frames, then close
    /// with the CRC-32 of the whole file.
    /// </summary>
    class FileWriter
    {
        public event EventHandler<FileProgressEventArgs> WriteFileProgress;

        private const int headerBytes = 6;
        private const int extraBytes = 1;
        private const int writeAttempts = 3;
        private readonly int maxDataBytesPerFrame;

        private readonly BuCommands buCommands;
        private readonly object lockObject = new object();

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        public FileWriter(ILinkDevice linkDevice, BuCommands buCommands)
        {
            this.buCommands = buCommands;
            // Payload per frame is the link's output packet size minus 6 header bytes and 1 extra
            // byte; a 64-byte packet carries 57 data bytes.
            this.maxDataBytesPerFrame = linkDevice.OutputPacketSize - headerBytes - extraBytes;
        }

        /// <summary>
        /// One write at a time; a failed attempt is started again from the open, up to
        /// <see cref="writeAttempts"/> times, and the last failure is thrown.
        /// </summary>
        public void WriteFile(string fileName, byte[] fileData, Action<ProgressEventArgs> progressCallback, object userState, long? messageTimeouts = null)
        {
            lock (lockObject)
            {
                for (var attempt = 1; ; attempt++)
                {
                    try
                    {
                        WriteFileWithoutRetry(fileName, fileData, progressCallback, userState, messageTimeouts);
                        return;
                    }
                    catch (Exception e) when (attempt < writeAttempts)
                    {
                        log.Warn(e, "Writing {0} failed (attempt {1} of {2}), retrying.", fileName, attempt, writeAttempts);
                    }
                }
            }
        }

        private void WriteFileWithoutRetry(string fileName, byte[] fileData, Action<ProgressEventArgs> progressCallback, object userState, long? messageTimeouts = null)
        {
            // With no timeout given, open waits 2.5 s and close waits 180 s; a given timeout is
            // used for both.
            if (!messageTimeouts.HasValue)
            {
                //OpenWrite has to erase the flash which can take a long time
                var openWriteParameters = new OpenWriteParameters(fileName, (uint)fileData.Length);
                buCommands.OpenWrite(openWriteParameters, BuCommands.DefaultTimeout);
            }
            else
            {
                var openWriteParameters = new OpenWriteParameters(fileName, (uint)fileData.Length);
                buCommands.OpenWrite(openWriteParameters, (int)messageTimeouts);
            }

            const int dataOffset = 0;
            int bytesTransmitted = 0;

            // A 130-byte file at 57 bytes per frame goes out as 57, 57 and 16 bytes.
            while (bytesTransmitted < fileData.Length)
            {
                var numBytes =
                    (int)Math.Min(maxDataBytesPerFrame, fileData.Length - bytesTransmitted);

                var fileDataPacket = new byte[numBytes];
                Array.Copy(fileData,
                    bytesTransmitted + dataOffset,
                    fileDataPacket,
                    0,
                    numBytes);
                var writeNextParameters = new WriteNextParameters(fileDataPacket);

                //Send file writes data asynchronously to achieve a higher data rates
                buCommands.WriteNext(writeNextParameters);

                //If the connected device does not post its messages fast enough the command queue will 
                //block until it is able to add another message, thus blocking this file write
                //loop. Any write timeouts meanwhile will still be observed.

                OnFileProgress(bytesTransmitted + numBytes, fileData.Length, progressCallback, userState);
                // Adds a full frame even on the last, shorter one; this only ends the loop, and
                // progress above uses the real count.
                bytesTransmitted += maxDataBytesPerFrame;
            }

            var crc32 = PelnorenLib.Utils.Crc32Calculator.CalculateCrc32(fileData);
            // The CloseFile command drains all asynchronous messages and sends it's ack last
            // meaning the FileWriteNext messages have been received when the ack is received.

            try
            {
                if (!messageTimeouts.HasValue)
                {
                    var closeFileParameters = new CloseFileParameters(crc32);
                    buCommands.CloseFile(closeFileParameters, 180000);
                }
                else
                {
                    var closeFileParameters = new CloseFileParameters(crc32);
                    buCommands.CloseFile(closeFileParameters, (int)messageTimeouts);
                }

            }
            catch (TimeoutException)
            {
                if (fileData.Length != 0)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Raises the same progress both as an event and through the caller's callback.
        /// </summary>
        private void OnFileProgress(int numBytesWritten, int totalBytes, Action<ProgressEventArgs> progressCallback, object userState)
        {
            var fileProgressEventArgs = new FileProgressEventArgs
            {
                BytesTranceived = numBytesWritten,
                TotalBytes = totalBytes,
                UserState = userState
            };

            var progressEventArgs = new ProgressEventArgs(numBytesWritten, totalBytes, userState);

            WriteFileProgress?.Invoke(this, fileProgressEventArgs);
            progressCallback?.Invoke(progressEventArgs);
        }
    }
}
