using System;
using System.IO;
using System.Text;
using System.Threading;
using HidLib;
using NLog;

namespace PelnorenLib.General
{
    /// <summary>
    /// Carries messages over one link, one message per frame, HID and Bluetooth alike.
    /// <para>Frame layout (little-endian):</para>
    /// <list type="bullet">
    /// <item>byte 0-1: message key (u16).</item>
    /// <item>byte 2-3: payload length n (u16).</item>
    /// <item>byte 4: frame type, 0 = message, 1 = text (SendText, ASCII; the key is 0).</item>
    /// <item>byte 5: sequence number. The host numbers its frames 0..255 and round again; an ack
    /// message from the unit (key = the ack key given to the constructor) carries in this byte the
    /// number of the last host frame it has taken in. In any other message from the unit this byte
    /// is the status (Message.Status): in a reply, 0 = no error, else the error code.</item>
    /// <item>byte 6 on: the n payload bytes, then zero padding up to the link's frame size. A
    /// reply's payload is its data alone, from the first byte.</item>
    /// </list>
    /// <para>ILinkDevice.Write takes the frame without the report ID (Hid puts report ID 0 before
    /// it, Bth pads it to 1024 bytes); ILinkDevice.Read returns the report with the report ID in
    /// byte 0, which is dropped here. A payload therefore holds at most OutputPacketSize - 7 bytes:
    /// 58 on 65-byte HID reports, 1017 on 1024-byte Bluetooth frames.</para>
    /// <para>Flow control: the unit sends an ack after every so many frames it has taken in (the
    /// interval the SDKs set with SetAck / SetAckInterval). Once the first ack has come, a send
    /// waits while AckWindow frames are unacknowledged, and gives up with a TimeoutException after
    /// AckTimeout. A unit that never acks is never waited for.</para>
    /// <para>A reader thread reads the link; a null read is the link's read timeout while the
    /// unit is quiet, or, when the link is no longer connected, its loss, which is reported through
    /// SocketException. Disconnect stops the socket but leaves the link open.</para>
    /// </summary>
    internal class MessageSocket : IMessageSocket
    {
        /// <summary>
        /// Unacknowledged frames allowed in flight; at least the largest ack interval the SDKs set
        /// (28 and 32).
        /// </summary>
        internal const int AckWindow = 64;

        internal const int AckTimeout = 10000;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly ushort ackKey;
        private readonly IFrameParser frameParser = new FrameParser();
        private readonly Thread readerThread;
        private readonly object sendLock = new object();
        private readonly object ackLock = new object();

        private volatile bool running = true;
        private bool ackSeen;
        private byte ackedSequence;
        private byte nextSequence;

        public MessageSocket(ILinkDevice linkDevice, ushort ackKey)
        {
            LinkDevice = linkDevice;
            this.ackKey = ackKey;
            readerThread = new Thread(ReadLoop) { IsBackground = true, Name = "MessageSocket reader" };
            readerThread.Start();
        }

        public bool Connected => running && LinkDevice.Connected;

        public ILinkDevice LinkDevice { get; }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<SocketExceptionEventArgs> SocketException;
        public event EventHandler<FrameDataEventArgs> FrameReceived;
        public event EventHandler<FrameDataEventArgs> FrameTransmitted;
        public event EventHandler<TextFrameEventArgs> TextFrameReceived;
        public event EventHandler<TextFrameEventArgs> TextFrameTransmitted;

        /// <summary>
        /// Stops the reader (it ends after the read in progress) and wakes senders waiting for an
        /// ack. The link itself stays open.
        /// </summary>
        public void Disconnect()
        {
            running = false;
            lock (ackLock)
            {
                Monitor.PulseAll(ackLock);
            }
        }

        public void SendMessage(Message message)
        {
            SendFrame(message.Key, FrameParser.MessageFrame, message.Data);
        }

        public void SendText(string text)
        {
            SendFrame(0, FrameParser.TextFrame, Encoding.ASCII.GetBytes(text));
            TextFrameTransmitted?.Invoke(this, new TextFrameEventArgs(text));
        }

        /// <summary>
        /// True on the socket's own reader thread.
        /// </summary>
        public bool CheckAccess()
        {
            return Thread.CurrentThread == readerThread;
        }

        private void SendFrame(ushort key, byte frameType, byte[] payload)
        {
            lock (sendLock)
            {
                WaitForAckWindow();
                var frame = FrameParser.BuildFrame(key, frameType, nextSequence, payload);
                if (!LinkDevice.Write(frame))
                {
                    throw new IOException("Writing a frame to the link failed.");
                }
                nextSequence++;
                FrameTransmitted?.Invoke(this, new FrameDataEventArgs(frame));
            }
        }

        private void WaitForAckWindow()
        {
            lock (ackLock)
            {
                var deadline = DateTime.UtcNow.AddMilliseconds(AckTimeout);
                while (running && ackSeen && (byte)(nextSequence - 1 - ackedSequence) >= AckWindow)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(ackLock, left))
                    {
                        throw new TimeoutException("The device acknowledged no frames within " + AckTimeout + " ms.");
                    }
                }

                if (!running)
                {
                    throw new IOException("The message socket is disconnected.");
                }
            }
        }

        private void ReadLoop()
        {
            while (running)
            {
                byte[] report;
                try
                {
                    report = LinkDevice.Read();
                }
                catch (Exception e)
                {
                    Fail(e);
                    return;
                }

                if (!running)
                {
                    return;
                }

                if (report == null)
                {
                    if (!LinkDevice.Connected)
                    {
                        Fail(new IOException("The link to the device was lost."));
                        return;
                    }
                    continue;
                }

                if (report.Length <= 1)
                {
                    continue;
                }

                var frame = new byte[report.Length - 1];
                Array.Copy(report, 1, frame, 0, frame.Length);

                try
                {
                    OnFrame(frame);
                }
                catch (Exception e)
                {
                    log.Warn(e, "Frame dropped.");
                }
            }
        }

        private void OnFrame(byte[] frame)
        {
            FrameReceived?.Invoke(this, new FrameDataEventArgs(frame));

            if (FrameParser.GetFrameType(frame) == FrameParser.TextFrame)
            {
                var length = FrameParser.GetPayloadLength(frame);
                var text = Encoding.ASCII.GetString(frame, FrameParser.HeaderLength, length);
                TextFrameReceived?.Invoke(this, new TextFrameEventArgs(text));
                return;
            }

            var message = frameParser.ParseFrame(frame);
            if (message.Key == ackKey)
            {
                lock (ackLock)
                {
                    ackSeen = true;
                    ackedSequence = FrameParser.GetSequence(frame);
                    Monitor.PulseAll(ackLock);
                }
                return;
            }

            MessageReceived?.Invoke(this, new MessageReceivedEventArgs(message));
        }

        private void Fail(Exception e)
        {
            if (!running)
            {
                return;
            }

            running = false;
            log.Warn(e, "Message socket stopped.");
            SocketException?.Invoke(this, new SocketExceptionEventArgs(e));
        }
    }
}
