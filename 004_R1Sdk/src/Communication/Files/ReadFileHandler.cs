using R1Sdk.Commands;
using R1Sdk.CustomEvents;
using R1Sdk.Exceptions;
using R1Sdk.Files;
using R1Sdk.Models;
using PelnorenLib.Hid;
using System;
using PelnorenLib.General;

namespace R1Sdk.Communication.Files
{
    /// <summary>
    /// Class to handle reading of a file to/from the reader
    /// </summary>
    internal class ReadFileHandler
    {
        /// <summary>
        /// Event fired when a read data transfer is received from the file responder.
        /// </summary>
        public event EventHandler<FileReceivedEventArgs> FileReceived;
        /// <summary>
        /// Also carries read errors: these arrive with Exception set and BytesTranceived 0.
        /// </summary>
        public event EventHandler<FileProgressEventArgs> ReadFileProgress;

        /// <summary>
        /// Method to handle the start of a file read transfer
        /// </summary>
        /// <param name="fileLength">length of file</param>
        public void OnStartOfFile(uint? fileLength)
        {
            // A new builder per file, so data from an earlier, unfinished transfer is discarded.
            readFileBuilder = new ReadFileBuilder();
            readFileBuilder.OnStartOfFile(fileLength);
        }

        /// <summary>
        /// Method to handle file data event
        /// </summary>
        /// <param name="message">The message which was pushed</param>
        public void OnFileData(Message message)
        {
            var readFileDataParameters = new ReadFileDataParameters();
            
            PelnorenEventMessage.GetParameters(message, readFileDataParameters);

            try
            {
                // A builder failure is reported through ReadFileProgress, with no progress event
                // after it.
                readFileBuilder.OnFileData(readFileDataParameters);
            }
            catch(Exception ex)
            {
                OnFileException(ex);
                return;
            }
            OnFileProgress(readFileBuilder);
        }

        /// <summary>
        /// Method to handle end of read transfer
        /// </summary>
        /// <param name="message">The message which was pushed</param>
        public void OnEndOfFile(Message message)
        {
            var readFileEndParameters = new ReadFileEndParameters();
            PelnorenEventMessage.GetParameters(message, readFileEndParameters);

            try
            {
                // A nonzero device error code skips the builder and FileReceived entirely. The
                // error is reported only as a ReadFileException carrying the FileError.
                if(readFileEndParameters.ErrorCode != ErrorCode.Success)
                {
                    FileError fileError = readFileEndParameters.ErrorCode.ToFileError();
                    throw new ReadFileException($"Error when reading file: {fileError}", fileError);
                }
                var fileContent = readFileBuilder.OnEndOfFile(readFileEndParameters.Crc32);
                FileReceived?.Invoke(this, new FileReceivedEventArgs{ FileData = fileContent});
            }
            catch(Exception ex)
            {
                OnFileException(ex);
            }            
        }

        private void OnFileProgress(ReadFileBuilder readFileBuilder)
        {
            ReadFileProgress?.Invoke(this, new FileProgressEventArgs { BytesTranceived = readFileBuilder.BytesReceived, Exception = null });
        }

        private void OnFileException(Exception ex)
        {
            ReadFileProgress?.Invoke(this, new FileProgressEventArgs { BytesTranceived = 0, Exception = ex });
        }

        /// <summary>
        /// Initialised up front, so data arriving before any start-of-file goes to an empty
        /// builder.
        /// </summary>
        private ReadFileBuilder readFileBuilder = new ReadFileBuilder();
        private readonly object lockObject = new object();
    }
}
