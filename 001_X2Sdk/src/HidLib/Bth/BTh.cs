/*
 * Wraps one RFCOMM link to a Bluetooth device as a fixed-size frame channel. Connect opens the
 * socket stream. Write pads each payload to a full 1024-byte frame, and Read blocks until a whole
 * frame has arrived. Reads and writes each have their own lock, so one reader and one writer can
 * run at the same time. A zero-byte read means the peer closed the link; it runs Disconnect, which
 * raises DeviceDisconnected at most once.
 */
using System;
using System.Diagnostics;
using System.IO;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using NLog;

namespace HidLib.Bth
{
    internal sealed class Bth : IDisposable
    {
        /// <summary>
        /// Every frame sent or received is exactly this many bytes.
        /// </summary>
        private const int frameLength = 1024;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Read stores the frame from index 1 onward, so the returned array is 1025 bytes and byte
        /// 0 stays zero.
        /// </summary>
        public short InputReportByteLength => frameLength + 1;

        public short OutputReportByteLength => frameLength;

        internal BluetoothDeviceInfo DeviceInfo { get; private set; }

        public ushort VendorId { get; }

        public ushort ProductId { get; }

        private readonly BluetoothClient bthClient;

        private Stream stream;

        public bool Connected => bthClient.Connected;

        public event Action DeviceDisconnected;

        /// <summary>
        /// The first Disconnect call sets this flag. Later calls, whether from Read, Dispose or
        /// callers, then return early.
        /// </summary>
        private bool disconnected;

        /// <summary>
        /// Separate locks for reading and writing mean a blocked Read never holds up a Write.
        /// </summary>
        private readonly object rxLock = new object();
        private readonly object txLock = new object();


        public Bth(BluetoothDeviceInfo deviceInfo, ushort vid, ushort pid)
        {
            VendorId = vid;
            ProductId = pid;
            DeviceInfo = deviceInfo ?? throw new ArgumentNullException("deviceInfo");
            bthClient = new BluetoothClient();
        }


        public void Connect()
        {
            var address = DeviceInfo.DeviceAddress;
            var uuid = BluetoothService.SerialPort;
            // Targets the serial-port service UUID on RFCOMM port 1 of the device's address.
            var bthep = new BluetoothEndPoint(address, uuid, 1);

            bthClient.Connect(bthep);
            // Read and Write use this stream directly, so they may only be called after Connect
            // has succeeded.
            stream = bthClient.GetStream();
        }


        public void Disconnect()
        {
            // StackFrame(1) names the calling method for the log. This line runs even when the
            // link is already disconnected.
            log.Debug("Disconnecting Bluetooth link. Called from {0}.", new StackFrame(1).GetMethod().Name);

            if (disconnected)
                return;

            disconnected = true;

            // Exceptions from Close, from DeviceDisconnected handlers or from Dispose are
            // swallowed. If one throws, the steps after it are skipped, but the disconnected flag
            // stays set.
            try
            {
                bthClient.Close();

                DeviceDisconnected?.Invoke();

                bthClient.Dispose();
            }
            catch (Exception)
            {
            }
        }


        public bool Write(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            if (data.Length > frameLength)
                throw new ArgumentOutOfRangeException("data", data.Length,
                    string.Format("Length must not exceed {0}.", frameLength));

            // Example: a 10-byte payload goes out as 1024 bytes, with bytes 10 to 1023 set to
            // zero.
            var buffer = new byte[frameLength];
            data.CopyTo(buffer, 0);

            lock (txLock)
            {
                stream.Write(buffer, 0, frameLength);
                stream.Flush();
            }

            return true;
        }


        public byte[] Read(int timeout)
        {
            lock (rxLock)
            {
                // The timeout, in milliseconds, applies to each stream read on its own. The total
                // wait can exceed it when a frame arrives in pieces.
                stream.ReadTimeout = timeout;
                var data = new byte[InputReportByteLength];
                var count = 0;

                do
                {
                    var received = 0;

                    try
                    {
                        // Each read appends after the bytes already received, shifted by one for
                        // the unused first byte, and asks only for the bytes still missing.
                        // Example: with count 600, the next read writes from index 601 and asks
                        // for up to 424 bytes.
                        received = stream.Read(data, count + 1, frameLength - count);
                    }
                    catch (IOException)
                    {
                        // An IOException, including a read timeout, returns null without
                        // disconnecting. Any partial frame is dropped.
                        return null;
                    }

                    // Zero bytes means the end of the stream, so the link is torn down and
                    // DeviceDisconnected is raised.
                    if (received == 0)
                    {
                        Disconnect();
                        return null;
                    }

                    count += received;

                } while (count < frameLength);

                return data;
            }
        }

        /// <summary>
        /// Equality goes by DeviceInfo. Two wrappers around the same device info compare equal even
        /// though each has its own client.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (other.GetType() != GetType())
                return false;

            return Equals((Bth)other);
        }


        /// <summary>
        /// Disconnects first, raising DeviceDisconnected if it has not fired yet, then drops all
        /// handlers.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            DeviceDisconnected = null;
        }


        private bool Equals(Bth other)
        {
            return DeviceInfo.Equals(other.DeviceInfo);
        }


        public override int GetHashCode()
        {
            return DeviceInfo.GetHashCode();
        }
    }
}
