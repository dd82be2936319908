/*
 * Reassembles files the device pushes on its own through the async start, data and end messages.
 * Each start creates a new ReadFileBuilder and remembers the announced name, data is appended, and
 * a successful end raises AsyncFileReceived with the name and bytes. Builder failures are not
 * thrown but reported through AsyncFileProgress with the exception set, while normal progress
 * reports the bytes received so far.
 */
using System;
using PelnorenLib.General;
using X2Sdk.Communication.Commands;

namespace X2Sdk.Communication.Files
{
    class AsyncFileHandler
    {
        /// <summary>
        /// Null until the first async start; afterwards it holds the builder of the latest
        /// transfer.
        /// </summary>
        private ReadFileBuilder readFileBuilder;

        private string nameOfReceivedFile;

        public event EventHandler<AsyncFileReceivedEventArgs> AsyncFileReceived;
        public event EventHandler<FileProgressEventArgs> AsyncFileProgress;

        public void OnStartOfFile(Message message)
        {
            var asyncStartOfFileParameters = new AsyncStartOfFileParameters();
            PelnorenLib.Hid.PelnorenEventMessage.GetParameters(message, asyncStartOfFileParameters);

            // A new start replaces the builder, dropping any unfinished transfer's data.
            readFileBuilder = new ReadFileBuilder();
            readFileBuilder.OnStartOfFile(asyncStartOfFileParameters.FileLength);
            nameOfReceivedFile = asyncStartOfFileParameters.FileName;
        }

        public void OnFileData(Message message)
        {
            // Data before any start is dropped without a progress event.
            if (readFileBuilder == null)
            {
                return;
            }

            var fileDataParameters = new AsyncFileDataParameters();
            PelnorenLib.Hid.PelnorenEventMessage.GetParameters(message, fileDataParameters);
            try
            {
                readFileBuilder.OnFileData(fileDataParameters.Data);
            }
            catch (Exception ex)
            {
                OnFileException(ex);
            }
            // Raised after every data message, so a failed write yields an error event immediately
            // followed by a normal one.
            OnFileProgress(readFileBuilder);
        }

        public void OnEndOfFile(Message message)
        {
            // If we did not receive the header packet, the file builder is null.
            if (readFileBuilder == null)
            {
                return;
            }

            var endOfFileParameters = new AsyncEndOfFileParameters();
            PelnorenLib.Hid.PelnorenEventMessage.GetParameters(message, endOfFileParameters);

            try
            {
                var fileData = readFileBuilder.OnEndOfFile(endOfFileParameters.Crc32);
                // Null means the builder had no transfer running, for instance after a failed data
                // write, so no file is reported.
                if (fileData == null)
                {
                    return;
                }
                AsyncFileReceived?.Invoke(this, new AsyncFileReceivedEventArgs { FileName = nameOfReceivedFile, FileData = fileData });
            }
            catch (Exception ex)
            {
                OnFileException(ex);
            }
        }

        private void OnFileProgress(ReadFileBuilder readFileBuilder)
        {
            AsyncFileProgress?.Invoke(
                this,
                new FileProgressEventArgs
                {
                    BytesTranceived = readFileBuilder.BytesReceived,
                    Exception = null
                });
        }

        /// <summary>
        /// Error reports carry zero bytes, not the count reached so far.
        /// </summary>
        private void OnFileException(Exception ex)
        {
            AsyncFileProgress?.Invoke(
                this,
                new FileProgressEventArgs
                {
                    BytesTranceived = 0,
                    Exception = ex,
                });
        }
    }
}
