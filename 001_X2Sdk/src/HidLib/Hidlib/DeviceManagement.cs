/*
 * Locates present device interfaces of a given interface class through setupapi, returning their
 * paths and device instance ids, and subscribes a window to arrival and removal notices for that
 * class. RegisterForDeviceNotifications gives back a handle that StopReceivingDeviceNotifications
 * later releases; between the two, the window's WM_DEVICECHANGE messages can be passed to
 * GetDevicePathName to learn which interface path they concern. The private structs mirror the
 * native broadcast and setupapi data layouts, and each carries a size field that is filled in
 * before the native call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Hidlib
{
    /// <summary>
    /// Finds device interfaces of a class through setupapi and registers a window for their
    /// arrival and removal notifications (Windows only).
    /// </summary>
    internal sealed class DeviceManagement
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct DevBroadcastDeviceInterface
        {
            internal int dbcc_size;
            internal int dbcc_devicetype;
            internal int dbcc_reserved;
            internal Guid dbcc_classguid;
            /// <summary>
            /// Stands for the first character of the variable-length name only; GetDevicePathName
            /// uses its offset to find where the name begins in the native message.
            /// </summary>
            internal short dbcc_name;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DevBroadcastHdr
        {
            internal int dbch_size;
            internal int dbch_devicetype;
            internal int dbch_reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SpDeviceInterfaceData
        {
            /// <summary>
            /// Set to Marshal.SizeOf of this struct before each enumeration call, as
            /// FindDeviceFromGuid does.
            /// </summary>
            internal int cbSize;
            internal Guid InterfaceClassGuid;
            internal int Flags;
            internal IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SpDevinfoData
        {
            internal int cbSize;
            internal Guid ClassGuid;
            internal int DevInst;
            internal IntPtr Reserved;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, int memberIndex, ref SpDeviceInterfaceData deviceInterfaceData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, int flags);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SpDeviceInterfaceData deviceInterfaceData, IntPtr deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, ref int requiredSize, ref SpDevinfoData deviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetupDiGetDeviceInstanceId(IntPtr deviceInfoSet, ref SpDevinfoData deviceInfoData, StringBuilder deviceInstanceId, int deviceInstanceIdSize, ref int requiredSize);

        /// <summary>
        /// The path of the device interface a WM_DEVICECHANGE message is about, or "" when the
        /// message is not about a device interface.
        /// </summary>
        internal string GetDevicePathName(Message m)
        {
            if (m.LParam == IntPtr.Zero)
            {
                return string.Empty;
            }

            var header = (DevBroadcastHdr)Marshal.PtrToStructure(m.LParam, typeof(DevBroadcastHdr));
            if (header.dbch_devicetype != Win32Constants.DBT_DEVTYP_DEVICEINTERFACE)
            {
                return string.Empty;
            }

            var nameOffset = Marshal.OffsetOf(typeof(DevBroadcastDeviceInterface), "dbcc_name").ToInt32();
            // The header size covers the whole message, so the bytes past the name offset are
            // UTF-16 characters: with the name at offset 28 on this layout, a size of 100 gives
            // (100 - 28) / 2 = 36 characters, and terminating NULs are trimmed after.
            var nameChars = (header.dbch_size - nameOffset) / 2;
            return Marshal.PtrToStringUni(IntPtr.Add(m.LParam, nameOffset), nameChars).TrimEnd('\0');
        }

        internal bool RegisterForDeviceNotifications(IntPtr formHandle, Guid classGuid, ref IntPtr deviceNotificationHandle)
        {
            var filter = new DevBroadcastDeviceInterface
            {
                dbcc_devicetype = Win32Constants.DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_classguid = classGuid
            };
            // The size can only be measured once the struct exists; the native call reads the
            // filter's length from this field.
            filter.dbcc_size = Marshal.SizeOf(filter);

            var buffer = Marshal.AllocHGlobal(filter.dbcc_size);
            try
            {
                Marshal.StructureToPtr(filter, buffer, false);
                deviceNotificationHandle = RegisterDeviceNotification(formHandle, buffer, Win32Constants.DEVICE_NOTIFY_WINDOW_HANDLE);
                return deviceNotificationHandle != IntPtr.Zero;
            }
            finally
            {
                // The filter buffer is released whatever the result; only the returned
                // notification handle is kept.
                Marshal.FreeHGlobal(buffer);
            }
        }

        internal void StopReceivingDeviceNotifications(IntPtr deviceNotificationHandle)
        {
            // A zero handle, as left by a failed or never made registration, is skipped.
            if (deviceNotificationHandle != IntPtr.Zero)
            {
                UnregisterDeviceNotification(deviceNotificationHandle);
            }
        }

        /// <summary>
        /// Fills the arrays with the paths and instance ids of the present devices of the class,
        /// at most as many as the arrays hold. False when none was found.
        /// </summary>
        internal static bool FindDeviceFromGuid(Guid classGuid, ref string[] devicePathNames, ref string[] hierarchyIds)
        {
            // DIGCF_DEVICEINTERFACE makes classGuid an interface class, and DIGCF_PRESENT limits
            // the list to devices now attached.
            var deviceInfoSet = SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero,
                Win32Constants.DIGCF_PRESENT | Win32Constants.DIGCF_DEVICEINTERFACE);
            // Both zero and the invalid-handle value -1 are treated as failure.
            if (deviceInfoSet == IntPtr.Zero || deviceInfoSet == new IntPtr(HidLib.FileIO.InvalidHandleValue))
            {
                return false;
            }

            var found = 0;
            try
            {
                // The array length caps how many interfaces are visited; found never exceeds
                // memberIndex, so it stays within devicePathNames, while hierarchyIds must be at
                // least as long.
                for (var memberIndex = 0; memberIndex < devicePathNames.Length; memberIndex++)
                {
                    var interfaceData = new SpDeviceInterfaceData();
                    interfaceData.cbSize = Marshal.SizeOf(interfaceData);
                    if (!SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref classGuid, memberIndex, ref interfaceData))
                    {
                        // Enumeration fails once memberIndex passes the last interface, which ends
                        // the search.
                        break;
                    }

                    var infoData = new SpDevinfoData();
                    infoData.cbSize = Marshal.SizeOf(infoData);
                    var requiredSize = 0;
                    // Called with no buffer only to learn requiredSize and fill infoData; its
                    // false result here is expected and ignored.
                    SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, ref requiredSize, ref infoData);

                    var detail = Marshal.AllocHGlobal(requiredSize);
                    try
                    {
                        // cbSize of SP_DEVICE_INTERFACE_DETAIL_DATA: 8 on 64-bit, 6 on 32-bit
                        // (a DWORD and one packed character); the path starts at offset 4.
                        Marshal.WriteInt32(detail, IntPtr.Size == 8 ? 8 : 4 + Marshal.SystemDefaultCharSize);
                        if (!SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, detail, requiredSize, ref requiredSize, ref infoData))
                        {
                            // A device whose detail cannot be read is skipped without advancing
                            // found, so the next one takes its slot; the finally still frees the
                            // buffer.
                            continue;
                        }
                        // The path is read from just past the 4-byte cbSize field.
                        devicePathNames[found] = Marshal.PtrToStringAuto(IntPtr.Add(detail, 4));
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(detail);
                    }

                    var instanceId = new StringBuilder(256);
                    var idSize = 0;
                    // An instance id that does not fit 256 characters, or any other failure,
                    // leaves an empty string in that slot.
                    hierarchyIds[found] = SetupDiGetDeviceInstanceId(deviceInfoSet, ref infoData, instanceId, instanceId.Capacity, ref idSize)
                        ? instanceId.ToString()
                        : string.Empty;
                    found++;
                }
            }
            finally
            {
                // The device info list is destroyed on every exit, including an exception out of
                // the loop.
                SetupDiDestroyDeviceInfoList(deviceInfoSet);
            }

            return found > 0;
        }
    }
}
