using System;
using System.Threading;
using NLog;
using R1Sdk.Commands;
using R1Sdk.CustomEvents;

namespace R1Sdk.Files
{
    /// <summary>
    /// Turns the event-driven read into a blocking call: it sends the read request, then waits
    /// until the file arrives, a transfer error is reported or the wait times out.
    /// </summary>
    internal class FileReader
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private const int TimeOutMiliseconds = 60000;

        private readonly R1Commands r1Commands;

        private byte[] receivedFileData;
        private Exception fileException;

        private readonly object readLock = new object();
        private readonly object responseLock = new object();

        public FileReader(R1Commands r1Commands)
        {
            this.r1Commands = r1Commands;
        }

        public byte[] ReadFile(ushort fileId, uint arg1, uint arg2)
        {
            lock (readLock)
            {
                fileException = null;
                receivedFileData = null;

                // Subscribed before the request is sent so that data arriving right after the ack
                // is not missed.
                r1Commands.ReadFileProgress += R1CommandsReadFileProgress;
                r1Commands.FileReceived += R1CommandsFileReceived;
                try
                {
                    // Holding the response lock from the request until Wait means the end of the
                    // file cannot be signalled before this thread is waiting.
                    lock (responseLock)
                    {
                        r1Commands.ReadFileCommand(fileId, arg1, arg2);
                        if (!Monitor.Wait(responseLock, TimeOutMiliseconds))
                        {
                            log.Debug("Timeout reading file " + fileId);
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
                    r1Commands.ReadFileProgress -= R1CommandsReadFileProgress;
                    r1Commands.FileReceived -= R1CommandsFileReceived;
                }
            }
        }

        private void R1CommandsFileReceived(object sender, FileReceivedEventArgs e)
        {
            lock (responseLock)
            {
                receivedFileData = e.FileData;
                Monitor.PulseAll(responseLock);
            }
        }

        private void R1CommandsReadFileProgress(object sender, FileProgressEventArgs e)
        {
            if (e.Exception == null)
            {
                return;
            }

            lock (responseLock)
            {
                fileException = e.Exception;
                Monitor.PulseAll(responseLock);
            }
        }
    }
}
