/*
 * Owns the message socket and the R1Commands built on a link device. Open builds the socket,
 * command queue and commands, hooks socket events, then retries initialization; IsOpen is set and
 * Opened raised only after that succeeds. Socket frame and text events are re-raised as this
 * class's own events. A socket exception is reported through BackgroundException and closes the
 * connection. The isOpening and isClosing flags are shared between Open, Close and the ready loop
 * so that a close in progress stops the retries.
 */
using System;
using HidLib;
using PelnorenLib;
using PelnorenLib.General;
using PelnorenLib.Hid;
using NLog;
using R1Sdk.Commands;

namespace R1Sdk.Device
{
    internal class UsbConnection
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        protected readonly ILinkDevice Device;
        private IMessageSocket messageSocket;

        private R1Commands commands;

        private readonly object readLock = new object();
        private readonly object writeLock = new object();
        private readonly object closeLock = new object();

        /// <summary>
        /// Lets WaitForDeviceReadyMessage keep trying while IsOpen is still false during Open.
        /// </summary>
        private bool isOpening;
        private bool isClosing;
        public event EventHandler<TextFrameEventArgs> MessageSocketTextFrameReceived;
        public event EventHandler<TextFrameEventArgs> MessageSocketTextFrameTransmitted;
        public event EventHandler<FrameDataEventArgs> MessageSocketFrameTransmitted;
        public event EventHandler<FrameDataEventArgs> MessageSocketFrameReceived;

        public string Address => Device.Address;

        public R1Commands Commands => commands;

        public event Action<UsbConnection> Opened;
        public event Action<UsbConnection> Closed;

        public event Action<Exception> BackgroundException;
        public bool IsOpen { get; private set; }

        internal UsbConnection(ILinkDevice device)
        {
            Device = device;
        }

        #region Open, close, read, and write

        /// <summary>
        /// Disconnects the socket if Close never ran; Close sets messageSocket to null, so this
        /// does nothing after a Close.
        /// </summary>
        ~UsbConnection()
        {
            messageSocket?.Disconnect();
        }

        public void Open()
        {
            isOpening = true;
            messageSocket = new MessageSocket(Device, (ushort)R1CommandId.Ack);
            CommandQueue commandQueue = new CommandQueue(messageSocket);
            commands = new R1Commands(commandQueue);
            messageSocket.SocketException += MessageSocketSocketException;
            messageSocket.FrameReceived += OnMessageSocketFrameReceived;
            messageSocket.FrameTransmitted += OnMessageSocketFrameTransmitted;
            messageSocket.TextFrameReceived += OnMessageSocketTextFrameReceived;
            messageSocket.TextFrameTransmitted += OnMessageSocketTextFrameTransmitted;
            var ready = false;
            try
            {
                // Any exception, including the TimeoutException after three failed tries, is
                // logged and Close is attempted; ready then stays false.
                ready = WaitForDeviceReadyMessage();
            }
            catch (Exception e)
            {
                log.Info(e.Message);
                try
                {
                    Close();
                }
                catch
                {
                    //Do nothing if fail on close
                }
            }
            finally
            {
                isOpening = false;
            }

            // IsOpen stays false for the whole of Open and becomes true only here, after a
            // successful ready check.
            IsOpen = ready;
            if (ready)
            {
                Opened?.Invoke(this);
            }
        }

        public void MessageSocketSendText(string text)
        {
            // Needs the socket created by Open; after Close, messageSocket is null.
            messageSocket.SendText(text);
        }

        private void OnMessageSocketFrameReceived(object sender, FrameDataEventArgs e)
        {
            MessageSocketFrameReceived?.Invoke(sender, e);
        }

        private void OnMessageSocketTextFrameTransmitted(object sender, TextFrameEventArgs e)
        {
            MessageSocketTextFrameTransmitted?.Invoke(sender, e);
        }

        private void OnMessageSocketTextFrameReceived(object sender, TextFrameEventArgs e)
        {
            MessageSocketTextFrameReceived?.Invoke(sender, e);
        }

        private void OnMessageSocketFrameTransmitted(object sender, FrameDataEventArgs e)
        {
            MessageSocketFrameTransmitted?.Invoke(sender, e);
        }

        public void Close()
        {
            // The check and set happen under the lock, so only one caller tears down; other calls
            // made while closing, including a socket exception raised during Close, return at
            // once.
            lock (closeLock)
            {
                if (isClosing)
                {
                    return;
                }

                isClosing = true;
            }
            log.Info("Closing connection to device.");
            if (messageSocket != null)
            {
                messageSocket.SocketException -= MessageSocketSocketException;
                messageSocket.FrameReceived -= OnMessageSocketFrameReceived;
                messageSocket.FrameTransmitted -= OnMessageSocketFrameTransmitted;
                messageSocket.TextFrameReceived -= OnMessageSocketTextFrameReceived;
                messageSocket.TextFrameTransmitted -= OnMessageSocketTextFrameTransmitted;
                messageSocket.Disconnect();
                // Cleared so a later Close skips teardown and the finalizer does not disconnect
                // again.
                messageSocket = null;
            }

            var wasOpen = IsOpen;
            IsOpen = false;
            // Closed is raised only for a connection that had opened, so a failed Open does not
            // raise it.
            if (wasOpen)
            {
                Closed?.Invoke(this);
            }

            // Reset outside the lock so the connection can be closed again after a later Open.
            isClosing = false;
        }

        #endregion Open, close, read, and write

        #region Initializing and waiting for device ready signal

        /// <summary>
        ///     Wait for device ready message, trying up to three times.
        /// </summary>
        /// <returns>Returns true if device ready message has been received</returns>
        private bool WaitForDeviceReadyMessage()
        {
            for (var i = 0; i < 3; i++)
            {
                // Stops retrying as soon as Close is running, or if the connection is neither open
                // nor opening.
                if (isClosing || (!IsOpen && !isOpening))
                {
                    return false;
                }

                try
                {
                    commands.Initialize();
                    return true;
                }
                catch (PelnorenResponseErrorException)
                {
                    return true;
                }
                catch
                {
                    // Instrument might not be ready for command directly after boot
                }
            }

            // Reached only after three failed tries; Open catches this and closes the connection.
            throw new TimeoutException("No device ready message was received from the instrument.");
        }

        private void MessageSocketSocketException(object sender, SocketExceptionEventArgs e)
        {
            BackgroundException?.Invoke(e.Exception);
            // Reports the exception first, then closes, which raises Closed if the connection was
            // open.
            Close();
        }

        #endregion Initializing and waiting for device ready signal
    }
}
