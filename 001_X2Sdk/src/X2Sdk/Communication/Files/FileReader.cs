/*
 * Turns the event-driven file read into a blocking call. ReadFile subscribes to the
 * BuEventHandler's read events, sends the read command, then waits on a monitor until a handler
 * stores bytes or an exception and pulses. readLock allows one read at a time because all reads
 * share the result fields and subscriptions; responseLock guards those fields and carries the wait
 * and the pulse.
 */
using System;
using System.Threading;
using NLog;
using X2Sdk.Communication.Commands;

namespace X2Sdk.Communication.Files
{
    class FileReader
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly BuEventHandler buEventHandler;
        private readonly BuCommands buCommands;

        private byte[] receivedFileData;
        private Exception fileException;

        private readonly Action<FileProgressEventArgs> progressCallback;

        private readonly object readLock = new object();
        private readonly object responseLock = new object();

        public FileReader(BuEventHandler buEventHandler, BuCommands buCommands,
            Action<FileProgressEventArgs> progressCallback = null)
        {
            this.buEventHandler = buEventHandler;
            this.buCommands = buCommands;
            this.progressCallback = progressCallback;
        }

        public byte[] ReadFile(string fileName, long? timeout = null)
        {
            lock (readLock)
            {
                // Cleared on each call so a previous read's result cannot leak into this one.
                fileException = null;
                receivedFileData = null;

                // Subscribed before the command goes out so no event is missed; the finally block
                // unsubscribes on every exit, including the empty-array return.
                buEventHandler.ReadFileProgress += BuEventHandlerFileProgress;
                buEventHandler.FileReceived += BuEventHandlerFileReceived;
                try
                {
                    var readFileParameters = new ReadFileParameters(fileName);

                    // The command is sent while holding responseLock, which both handlers need, so
                    // a reply that comes before Monitor.Wait cannot pulse early and be lost.
                    lock (responseLock)
                    {
                        try 
                        {
                            buCommands.ReadFile(readFileParameters, timeout);
                        }
                        catch (PelnorenLib.Hid.PelnorenResponseErrorException ex)
                        {
                            // Only this code becomes an empty result, which looks the same as a
                            // zero-length file; any other response error is rethrown.
                            if (ex.PelnorenResponseMessage.ErrorCode == 0x05)
                            {
                                //File not found
                                return new byte[0];
                            }
                            else
                            {
                                throw;
                            }
                        }

                        // Waits BuConstants.ReadFileTimeout (60000 ms) whatever the timeout
                        // argument, which only bounds the command itself.
                        if (!Monitor.Wait(responseLock, BuConstants.ReadFileTimeout))
                        {
                            log.Debug("Timeout reading file " + fileName);
                            throw new TimeoutException("FileReader.ReadFile timed out.");
                        }
                    }

                    if (fileException != null)
                    {
                        throw fileException;
                    }

                    return receivedFileData;
                }
                finally
                {
                    buEventHandler.ReadFileProgress -= BuEventHandlerFileProgress;
                    buEventHandler.FileReceived -= BuEventHandlerFileReceived;
                }
            }
        }

        /// <summary>
        /// Stores the assembled bytes and wakes the waiting ReadFile.
        /// </summary>
        private void BuEventHandlerFileReceived(object sender, FileReceivedEventArgs e)
        {
            lock (responseLock)
            {
                receivedFileData = e.FileData;
                Monitor.PulseAll(responseLock);
            }
        }

        private void BuEventHandlerFileProgress(object sender, FileProgressEventArgs e)
        {
            // Every progress event overwrites the stored exception, so only the last one counts.
            // A failed transfer raises no file-received event, so the error ends the wait itself.
            lock (responseLock)
            {
                fileException = e.Exception;
                if (fileException != null)
                {
                    Monitor.PulseAll(responseLock);
                }
            }

            progressCallback?.Invoke(e);
        }
    }
}
