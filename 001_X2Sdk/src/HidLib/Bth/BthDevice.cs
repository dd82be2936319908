/*
 * Adapts a Bth link to ILinkDevice. It fixes the per-read timeout at ten seconds and re-raises the
 * link's disconnect notice as LinkDisconnected, with itself as the device. Equality and hash code
 * come from the wrapped link, which compares device info.
 */
using System;
using System.Diagnostics;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using NLog;

namespace HidLib.Bth
{
    internal class BthDevice : ILinkDevice, IDisposable
    {
        /// <summary>
        /// In milliseconds; passed to Bth.Read on every call.
        /// </summary>
        private const int PacketReadTimeout = 10 * 1000;
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly Bth bth;

        public ushort VendorId => bth.VendorId;

        public ushort ProductId => bth.ProductId;

        public short InputPacketSize => bth.InputReportByteLength;

        public short OutputPacketSize => bth.OutputReportByteLength;

        public bool Connected => bth.Connected;

        public BluetoothDeviceInfo Info => bth.DeviceInfo;

        /// <summary>
        /// The type check also rules out a null address; in that case null is returned.
        /// </summary>
        public string Address => Info.DeviceAddress is BluetoothAddress ? Info.DeviceAddress.ToString() : null;

        internal event EventHandler<EventArgsLinkConnectivity> LinkDisconnected;

        internal BthDevice(BluetoothDeviceInfo deviceInfo, ushort vid, ushort pid)
        {
            bth = new Bth(deviceInfo, vid, pid);
            // Dispose removes this handler, so a disposed wrapper stops forwarding disconnects.
            bth.DeviceDisconnected += OnDeviceDisconnected;
            log.Debug("Created BthDevice device");
        }


        private void OnDeviceDisconnected()
        {
            LinkDisconnected?.Invoke(this, new EventArgsLinkConnectivity(this));
        }


        public void Connect()
        {
            log.Debug("Connecting to BthDevice {0}", Info.DeviceAddress);
            bth.Connect();
        }


        public void Disconnect()
        {
            log.Debug("Disconnecting Bth, called from " + new StackFrame(1).GetMethod().Name);
            bth.Disconnect();
        }


        /// <summary>
        /// Returns a 1025-byte frame. It returns null on timeout, on an IO error or when the link
        /// closes; only the last case also raises LinkDisconnected.
        /// </summary>
        public byte[] Read()
        {
            return bth.Read(PacketReadTimeout);
        }


        public bool Write(byte[] data)
        {
            return bth.Write(data);
        }


        public override string ToString()
        {
            // BthDeviceManager matches this name when checking whether a device is already
            // connected.
            return Info.DeviceName;
        }

        public override bool Equals(object other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (other.GetType() != GetType())
                return false;

            return Equals((BthDevice)other);
        }


        private bool Equals(BthDevice other)
        {
            return bth.Equals(other.bth);
        }


        public override int GetHashCode()
        {
            return bth.GetHashCode();
        }


        /// <summary>
        /// The handler is removed before disposing, so the disconnect done by Dispose does not
        /// raise LinkDisconnected.
        /// </summary>
        public void Dispose()
        {
            bth.DeviceDisconnected -= OnDeviceDisconnected;
            bth.Dispose();
        }
    }
}
