using System;
using System.Collections.Generic;

namespace HidLib
{
    /// <summary>
    /// Handles Human Interface Device (HID) communication with a USB device.
    /// </summary>
    internal class HidDevice : ILinkDevice
    {
        /// <summary>
        /// Also serves as the lock for Read. Write does not take the lock, so a write can run while
        /// a read is waiting.
        /// </summary>
        private readonly Hid hid;

        /// <summary>
        /// 10000 ms, so a Read with no incoming report blocks for up to 10 s.
        /// </summary>
        private const int PacketReadTimeout = 10000;


        #region Properties

        /// <summary>
        /// USB VID (Vendor ID) that the device has reported. Not available before the
        /// device has been successfully accessed once.
        /// </summary>
        public ushort VendorId => hid.VendorId;

        /// <summary>
        /// USB PID (Product ID) that the device has reported. Not available before the
        /// device has been successfully accessed once.
        /// </summary>
        public ushort ProductId => hid.ProductId;

        /// <summary>
        /// HID input packet size that the device has reported. Not available before the
        /// device has been successfully accessed once.
        /// </summary>
        public Int16 InputPacketSize => hid.InputReportByteLength;

        /// <summary>
        /// HID output packet size that the device has reported. Not available before the
        /// device has been successfully accessed once.
        /// </summary>
        public Int16 OutputPacketSize => hid.OutputReportByteLength;

        public bool Connected => hid.Connected;

        public string PathName { get; private set; }

        public string HidHierarchyId { get; private set; }

        #endregion

        #region Construction

        /// <summary>
        /// An unopenable or non-matching device does not throw; it yields an instance with
        /// Connected false. Only invalid arguments throw, from Hid's validation.
        /// </summary>
        internal HidDevice(string devicePathName, ushort vid, IEnumerable<ushort> pids, CommunicationProtocolMode protocolMode, string hidHierarchyId)
        {
            HidHierarchyId = hidHierarchyId;
            hid = new Hid(devicePathName, vid, pids, protocolMode);
            PathName = devicePathName;
        }

        public void Disconnect()
        {
            hid.Disconnect();
        }

        #endregion

        #region ILinkDevice Members

        public string Address => PathName;

        /// <summary>
        /// Returns null on failure or timeout. Otherwise it returns a copy, so the caller's array
        /// is independent of the Hid's buffer.
        /// </summary>
        public byte[] Read()
        {
            lock(hid)
            {
                if (!hid.Read(PacketReadTimeout))
                {
                    return null;
                }
                return (byte[])hid.InputReportBuffer.Clone();
           }
        }

        public bool Write(byte[] data)
        {
            return hid.Write(data);
        }

        #endregion
    }
}
