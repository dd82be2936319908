/*
 * Reassembles files requested with the read command. Each start builds a new ReadFileBuilder with
 * the announced length, data is appended, and the end checks the result and raises FileReceived.
 * Builder failures are reported through ReadFileProgress with the exception set rather than
 * thrown, which is how FileReader learns that a read failed.
 */
using System;
using PelnorenLib.General;
using X2Sdk.Communication.Commands;

namespace X2Sdk.Communication.Files
{
    class ReadFileHandler
    {
        /// <summary>
        /// Created up front, unlike in the async handler, so data that arrives before any start
        /// reaches an idle builder, which logs it and ignores it.
        /// </summary>
        private ReadFileBuilder readFileBuilder = new ReadFileBuilder();

        public event EventHandler<FileReceivedEventArgs> FileReceived;
        public event EventHandler<FileProgressEventArgs> ReadFileProgress;

        public void OnStartOfFile(Message message)
        {
            var startOfFileParameters = new StartOfFileParameters();
            PelnorenLib.Hid.PelnorenEventMessage.GetParameters(message, startOfFileParameters);

            readFileBuilder = new ReadFileBuilder();
            readFileBuilder.OnStartOfFile(startOfFileParameters.FileLength);
        }

        public void OnFileData(Message message)
        {
            var fileDataParameters = new FileDataParameters();
            PelnorenLib.Hid.PelnorenEventMessage.GetParameters(message, fileDataParameters);
            try
            {
                readFileBuilder.OnFileData(fileDataParameters.Data);
            }
            catch (Exception ex)
            {
                OnFileException(ex);
            }
            // Raised after every data message, even one whose write threw, right after the error
            // event.
            OnFileProgress(readFileBuilder);
        }

        public void OnEndOfFile(Message message)
        {
            var endOfFileParameters = new EndOfFileParameters();
            PelnorenLib.Hid.PelnorenEventMessage.GetParameters(message, endOfFileParameters);

            try
            {
                var fileData = readFileBuilder.OnEndOfFile(endOfFileParameters.Crc32);
                // A length or CRC mismatch throws before this line, so FileReceived is skipped and
                // the error is reported instead.
                FileReceived?.Invoke(this, new FileReceivedEventArgs { FileData = fileData });
            }
            catch (Exception ex)
            {
                OnFileException(ex);
            }
        }

        private void OnFileProgress(ReadFileBuilder readFileBuilder)
        {
            ReadFileProgress?.Invoke(
                this,
                new FileProgressEventArgs
                {
                    BytesTranceived = readFileBuilder.BytesReceived,
                    Exception = null
                });
        }

        private void OnFileException(Exception ex)
        {
            ReadFileProgress?.Invoke(
                this,
                new FileProgressEventArgs
                {
                    BytesTranceived = 0,
                    Exception = ex,
                });
        }
    }
}
