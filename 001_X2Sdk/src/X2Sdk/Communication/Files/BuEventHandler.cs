/*
 * Dispatches CommandQueue messages by key. The plain start, data and end-of-file messages go to a
 * ReadFileHandler, their async counterparts go to an AsyncFileHandler, and LinkedOther raises
 * AlreadyConnected; other keys are ignored. Events from both handlers are re-raised here with this
 * object as sender, so callers subscribe in one place.
 */
using System;
using PelnorenLib.General;
using X2Sdk.Communication.Commands;

namespace X2Sdk.Communication.Files
{
    class BuEventHandler
    {
        private readonly object lockObject = new object();

        private readonly ReadFileHandler readFileHandler;
        private readonly AsyncFileHandler asyncFileHandler;

        public event EventHandler<FileReceivedEventArgs> FileReceived;
        public event EventHandler<FileProgressEventArgs> ReadFileProgress;
        public event EventHandler<AsyncFileReceivedEventArgs> AsyncFileReceived;
        public event EventHandler<FileProgressEventArgs> AsyncFileProgress;

        public event Action AlreadyConnected;

        /// <summary>
        /// The subscriptions are made once and never removed, so this object keeps receiving queue
        /// messages for as long as the queue raises them.
        /// </summary>
        public BuEventHandler(CommandQueue commandQueue)
        {
            readFileHandler = new ReadFileHandler();
            asyncFileHandler = new AsyncFileHandler();

            commandQueue.MessageReceived += CommandQueueMessageReceived;
            readFileHandler.FileReceived += ReadFileHandlerFileReceived;
            readFileHandler.ReadFileProgress += ReadFileHandlerReadFileProgress;
            asyncFileHandler.AsyncFileReceived += AsyncFileHandlerAsyncFileReceived;
            asyncFileHandler.AsyncFileProgress += AsyncFileHandlerAsyncFileProgress;
        }

        /// <summary>
        /// The re-raised events keep the same args object and only change the sender to this
        /// handler.
        /// </summary>
        private void ReadFileHandlerFileReceived(object sender, FileReceivedEventArgs e)
        {
            FileReceived?.Invoke(this, e);
        }

        private void ReadFileHandlerReadFileProgress(object sender, FileProgressEventArgs e)
        {
            ReadFileProgress?.Invoke(this, e);
        }

        private void AsyncFileHandlerAsyncFileReceived(object sender, AsyncFileReceivedEventArgs e)
        {
            AsyncFileReceived?.Invoke(this, e);
        }

        private void AsyncFileHandlerAsyncFileProgress(object sender, FileProgressEventArgs e)
        {
            AsyncFileProgress?.Invoke(this, e);
        }

        private void CommandQueueMessageReceived(object sender, PelnorenLib.MessageReceivedEventArgs e)
        {
            var message = e.Message;

            // The raw key is cast to the enum; values matching no case fall to default and are
            // dropped.
            switch ((BuCommandIds) message.Key)
            {
                case BuCommandIds.StartOfFile:
                    readFileHandler.OnStartOfFile(message);
                    break;
                case BuCommandIds.FileData:
                    readFileHandler.OnFileData(message);
                    break;
                case BuCommandIds.EndOfFile:
                    readFileHandler.OnEndOfFile(message);
                    break;
                case BuCommandIds.AsyncStartOfFile:
                    asyncFileHandler.OnStartOfFile(message);
                    break;
                case BuCommandIds.AsyncFileData:
                    asyncFileHandler.OnFileData(message);
                    break;
                case BuCommandIds.AsyncEndOfFile:
                    asyncFileHandler.OnEndOfFile(message);
                    break;
                // Raised with no arguments; this message gets no further handling here.
                case BuCommandIds.LinkedOther:
                    AlreadyConnected?.Invoke();
                    break;
                default:
                    break;
            }
        }
    }
}
