using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using HidLib;
using HidLib.Bth;
using PelnorenLib;
using PelnorenLib.General;
using PelnorenLib.Hid;
using X2Sdk.Communication;
using X2Sdk.Communication.Commands;
using X2Sdk.Communication.Files;
using X2Sdk.Exceptions;
using X2Sdk.Interfaces;

namespace X2Sdk.Connections
{
    /// <summary>
    /// A connection to a base unit connected to the PC over USB or Bluetooth.
    /// </summary>
    public class HidSdkConnection : ISdkConnection
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly ILinkDevice device;
        /// <summary>
        /// Guards only the check-and-set of isClosing, not the rest of Close.
        /// </summary>
        private readonly object isClosingLock = new object();

        /// <summary>
        /// Filled from the event handler's thread and drained by fileReceiveThread, so FileReceived
        /// subscribers never run on the receive path. It is not cleared by Close.
        /// </summary>
        private readonly BlockingCollection<AsyncFileReceivedEventArgs> fileReceiveQueue =
            new BlockingCollection<AsyncFileReceivedEventArgs>();

        private BuCommands commands;

        private BuEventHandler eventHandler;

        private IMessageSocket messageSocket;

        /// <summary>
        /// Set by the AlreadyConnected event and reset at the start of each Open.
        /// </summary>
        private bool alreadyConnected;
        /// <summary>
        /// While true, EventHandlerAlreadyConnected only records the flag and leaves the decision
        /// to Open.
        /// </summary>
        private bool isOpening;
        private bool isClosing;
        private Thread fileReceiveThread;
        private Pinger pinger;

        /// <summary>
        /// Occurs when a file has been received from the base unit.
        /// </summary>
        public event FileReceivedEventHandler FileReceived;

        /// <summary>
        /// Occurs when an error happens in the background.
        /// </summary>
        public event Action<ISdkConnection, Exception> BackgroundException;

        /// <summary>
        /// Occurs when a connection has been opened.
        /// </summary>
        public event Action<ISdkConnection> Opened;

        /// <summary>
        /// Occurs when a connection is closed.
        /// </summary>
        public event Action<ISdkConnection> Closed;

        /// <summary>
        /// Gets the address of the base unit.
        /// This could be an IP or a MAC address.
        /// </summary>
        public string Address => device.Address;

        /// <summary>
        /// Gets a value indicating whether a connection has been opened and not closed.
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// Gets an informational string described this connection.
        /// <remarks>
        /// Client applications can set this value to something like the name of the base unit.
        /// It is a read-only property because it must either be set in the executing application
        /// or in one of the connection manager classes.
        /// It isn't a parameter to <see cref="Open"/> because you already have an instance of this
        /// class when calling Open.
        /// </remarks>
        /// </summary>
        public string Name { get; private set; }

        internal HidSdkConnection(ILinkDevice device, string name = null)
        {
            this.device = device;
            Name = name;
        }

        /// <summary>
        /// Drops the socket if the connection is collected without Close having run.
        /// </summary>
        ~HidSdkConnection()
        {
            messageSocket?.Disconnect();
        }


        private string DeviceTypeName => device is BthDevice ? "Bluetooth" : "USB";

        /// <summary>
        /// Attempts to open the HidSdkConnection, and starts listening for the DeviceReady message.
        /// </summary>
        /// <exception cref="ConnectionException">
        /// Thrown if the HID connection could not be opened.
        /// </exception>
        public virtual void Open()
        {
            isOpening = true;

            log.Info("Attempting to connect to base unit over {0}.", DeviceTypeName);

            alreadyConnected = false;

            // Socket, command queue, event handler and commands are rebuilt on every Open. Close
            // nulls the previous ones.
            messageSocket = new MessageSocket(device, (ushort)BuCommandIds.Ack);
            var commandQueue = new CommandQueue(messageSocket);
            eventHandler = new BuEventHandler(commandQueue);
            commands = new BuCommands(commandQueue, eventHandler);


            // Handlers are subscribed before the handshake so that an AlreadyConnected event sent
            // during HostReady is seen.
            messageSocket.SocketException += MessageSocketSocketException;
            eventHandler.AsyncFileReceived += EventHandler_AsyncFileReceived;
            eventHandler.AsyncFileProgress += EventHandlerAsyncFileProgress;
            eventHandler.AlreadyConnected += EventHandlerAlreadyConnected;

            try
            {
                // Waiting a little before starting hoping PC will then only start listening for 'host ready' message when BU is really ready
                Thread.Sleep(1500);

                log.Info("Waiting for device ready message.");
                commands.HostReady(device is BthDevice ? 1 : 5);
                // Virtual; the Bluetooth subclass skips it.
                SetAck();
                SetMode();
            }
            catch (Exception e)
            {
                log.Debug("The device is not ready.");
                try
                {
                    // Close errors are swallowed so the caller gets the ConnectionException below.
                    // IsOpen is still false here, so no Closed event is raised.
                    Close();
                }
                catch (Exception)
                {
                }

                var error = alreadyConnected ? ConnectionError.AlreadyConnected : ConnectionError.Unknown;
                throw new ConnectionException(this, $"An exception was thrown when opening {DeviceTypeName} connection.",
                    error, e);
            }
            finally
            {
                isOpening = false;
            }

            if (alreadyConnected)
            {
                // Released like a failed handshake; IsOpen is still false, so no Closed event.
                Close();
                throw new ConnectionException(this,
                    $"Base unit was already connected when trying to open {DeviceTypeName} connection.",
                    ConnectionError.AlreadyConnected);
            }

            IsOpen = true;

            // Only Bluetooth links are pinged. A failed ping closes the connection.
            if (device is BthDevice)
            {
                pinger = new Pinger(() => commands.Ping());
                pinger.PingFailed += (_, __) => Close();
                pinger.Start();
            }

            // Opened is raised before the file receive thread starts.
            Opened?.Invoke(this);

            // Background thread; it ends on its own once IsOpen turns false.
            fileReceiveThread = new Thread(FileReceiveThreadMain)
            {
                IsBackground = true, Name = "HidSdkConnection file receiver"
            };
            fileReceiveThread.Start();
        }

        /// <summary>
        /// Closes the HidSdkConnection.
        /// </summary>
        public void Close()
        {
            // Calls from the pinger, the socket or event handlers while a close is running return
            // at once.
            lock (isClosingLock)
            {
                if (isClosing)
                {
                    return;
                }

                isClosing = true;
            }

            pinger?.Stop();

            // StackFrame(1) logs the name of the method that called Close.
            log.Info("Closing connection to base unit over {0}. (Called by " + new StackFrame(1).GetMethod().Name + ")",
                DeviceTypeName);
            // Unsubscribed first so this handler and socket raise no more callbacks into a closing
            // connection.
            if (eventHandler != null)
            {
                eventHandler.AsyncFileReceived -= EventHandler_AsyncFileReceived;
                eventHandler.AsyncFileProgress -= EventHandlerAsyncFileProgress;
                eventHandler.AlreadyConnected -= EventHandlerAlreadyConnected;
                eventHandler = null;
            }

            if (messageSocket != null)
            {
                messageSocket.SocketException -= MessageSocketSocketException;
                messageSocket.Disconnect();
                messageSocket = null;
            }

            // The thread is not joined. It notices IsOpen is false within its 250 ms wait.
            fileReceiveThread = null;
            var wasOpen = IsOpen;
            IsOpen = false;
            // Closed is raised only after a successful Open, never for a failed one.
            if (wasOpen)
            {
                Closed?.Invoke(this);
            }

            // Reset so the connection can be closed again after a later Open.
            isClosing = false;
        }

        /// <summary>
        /// Writes a file to the base unit.
        /// </summary>
        /// <param name="fileName">The name of the file in the base unit.</param>
        /// <param name="fileData">The file content.</param>
        /// <param name="progressCallback">
        /// A callback method that will be invoked with progress events.
        /// This may run on another thread, so please dispatch to a UI thread if needed.
        /// </param>
        /// <param name="waitTimeoutMs">Maximum time allowed between transferred data when transferring the file in milliseconds.</param>
        /// <exception cref="FileException">Thrown when there was an error transferring the file.</exception>
        public void WriteFile(string fileName, byte[] fileData, FileProgressEventHandler progressCallback = null,
            long? waitTimeoutMs = null)
        {
            // Pings are suspended so a slow transfer is not taken for a lost link.
            pinger?.Suspend();

            Action<ProgressEventArgs> wrappedCallback =
                args => progressCallback?.Invoke(args.UserState as string, args.CurrentProgress, args.MaxProgress);
            try
            {
                commands.WriteFile(fileName, fileData, wrappedCallback, fileName, waitTimeoutMs);
            }
            catch (Exception e)
            {
                throw new FileException("An exception occured while writing file " + fileName + ".",
                    FileError.WriteError, e);
            }
            finally
            {
                pinger?.Resume();
            }

            log.Debug("Wrote file {0}.", fileName);
        }

        /// <summary>
        /// Reads a file from the base unit.
        /// </summary>
        /// <param name="fileName">The name of the file in the base unit.</param>
        /// <param name="progressCallback">
        /// A callback method that will be invoked with progress events.
        /// This may run on another thread, so please dispatch to a UI thread if needed.
        /// </param>
        /// <param name="waitTimeoutMs">Maximum time allowed between transferred data when transferring the file in milliseconds.</param>
        /// <returns>An array of bytes containing the file contents.</returns>
        /// <exception cref="FileException">Thrown when there was an error transferring the file.</exception>
        public byte[] ReadFile(string fileName, FileProgressEventHandler progressCallback = null, long? waitTimeoutMs = null)
        {
            pinger?.Suspend();

            log.Debug("Reading file {0}.", fileName);

            Action<ProgressEventArgs> wrappedCallback =
                args => progressCallback?.Invoke(args.UserState as string, args.CurrentProgress, args.MaxProgress);

            // The empty-file error is thrown after the try, so the generic catch does not rewrap
            // it as Unknown.
            Exception immediateThrow = null;
            byte[] returnData;
            try
            {
                returnData = commands.ReadFile(fileName, wrappedCallback, fileName, waitTimeoutMs);
                if (returnData.Length == 0)
                {
                    immediateThrow = new FileException($"The file {fileName} is empty.", FileError.EmptyFile);
                }

                // A ping that failed while the read was running is not reported.
                pinger?.IgnoreCurrentPing();
            }
            catch (IOException e)
            {
                var errorCode = FileError.ReadError;
                // A ReadFileException inside the IOException supplies the specific file error.
                if (e.InnerException is ReadFileException readFileException)
                {
                    errorCode = readFileException.Error;
                }

                throw new FileException("An IO exception occured while reading file " + fileName + ".", errorCode);
            }
            catch (Exception e)
            {
                throw new FileException("An unknown exception occured while reading file " + fileName + ".",
                    FileError.Unknown, e);
            }
            finally
            {
                pinger?.Resume();
            }

            if (immediateThrow != null)
            {
                throw immediateThrow;
            }

            return returnData;
        }

        /// <summary>
        /// Suppresses events sent from the base unit.
        /// </summary>
        /// <remarks>
        /// Use this to suppress events while you are working with files.
        /// </remarks>
        /// <param name="mute">True to suppress events.</param>
        public void MuteAsyncFiles(bool mute)
        {
            try
            {
                commands.MuteAsyncFiles(new MuteAsyncFilesParameters(mute));
            }
            catch (PelnorenResponseErrorException e) when (e.PelnorenResponseMessage.ErrorCode == (byte)BuErrorCodes.CmdNotImplemented)
            {
                // firmware may not implement this command
                log.Debug("MuteAsyncFiles not implemented.");
            }
        }

        /// <summary>
        /// Runs on the event handler's thread. It holds pings off for one interval and hands the
        /// file to the receive thread.
        /// </summary>
        private void EventHandler_AsyncFileReceived(object sender, AsyncFileReceivedEventArgs e)
        {
            pinger?.Pause();
            fileReceiveQueue.Add(e);
        }

        protected virtual void SetAck()
        {
            var p = new SetAckParameters(PelnorenMessageClass.Data | PelnorenMessageClass.Time | PelnorenMessageClass.Connect);
            commands.SetAck(p);
        }

        private void SetMode()
        {
            try
            {
                commands.SetAccessMode(new SetAccessModeParameters(0));
            }
            catch (PelnorenResponseErrorException e) when (e.PelnorenResponseMessage.ErrorCode == (byte)BuErrorCodes.CmdNotImplemented)
            {
                // firmware may not implement this command
                log.Debug("SetAccessMode not implemented.");
            }
        }


        /// <summary>
        /// Socket failures are reported to subscribers, then the connection is closed.
        /// </summary>
        private void MessageSocketSocketException(object sender, SocketExceptionEventArgs e)
        {
            BackgroundException?.Invoke(this, e.Exception);
            Close();
        }

        /// <summary>
        /// During Open only the flag is recorded. Once open, the unit is reported as taken by
        /// another host and the connection closes.
        /// </summary>
        private void EventHandlerAlreadyConnected()
        {
            log.Debug("AlreadyConnected");
            alreadyConnected = true;
            if (IsOpen && !isOpening)
            {
                BackgroundException?.Invoke(this, new ConnectionException(this,
                    "The device connected to another host.",
                    ConnectionError.BaseUnitConnectedOtherPcUsb));
                Close();
            }
        }

        private void EventHandlerAsyncFileProgress(object sender, FileProgressEventArgs e)
        {
            // Progress events without an exception are ignored; one with an exception closes the
            // connection.
            if (e.Exception == null)
            {
                return;
            }

            BackgroundException?.Invoke(this,
                new FileException("A background exception was thrown during an asynchronous operation.",
                    FileError.Unknown, e.Exception));
            log.Debug("Inner BackgroundException: " + e.Exception.Message);
            Close();
        }

        /// <summary>
        /// Polls every 250 ms so the loop sees IsOpen turn false. FileReceived runs on this thread.
        /// </summary>
        private void FileReceiveThreadMain()
        {
            while (IsOpen)
            {
                if (!fileReceiveQueue.TryTake(out var e, 250))
                {
                    continue;
                }

                pinger?.IgnoreCurrentPing();
                FileReceived?.Invoke(e.FileName, e.FileData);
            }
        }
    }
}
