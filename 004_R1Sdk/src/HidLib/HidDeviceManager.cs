/*
 * Tracks HID devices that match one vendor id and a list of product ids. Start registers for
 * notifications on the HID interface class and connects every matching device already present.
 * After that, WM_DEVICECHANGE arrival and removal messages reaching OnWndProcMessage, from the
 * hidden window or the caller's own, add and remove single paths. ConnectDevice keeps a HidDevice
 * only when it reports Connected. Each add or removal updates connectedDevices, raises
 * PropertyChanged for ConnectedDevices, and then raises DeviceConnected or DeviceDisconnected. A
 * power resume drops all devices and searches again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Hidlib;
using Microsoft.Win32;

namespace HidLib
{
    internal sealed class HidDeviceManager : IDisposable, INotifyPropertyChanged
    {
        private readonly ushort vid;
        private readonly List<ushort> pids;
        private readonly Guid hidGuid;
        /// <summary>
        /// Window handle that receives device notifications: the hidden HidWindow's handle, or one
        /// supplied by the caller.
        /// </summary>
        private readonly IntPtr formHandle;

        private readonly HidWindow window;
        private readonly CommunicationProtocolMode communicationProtocolMode;

        private readonly DeviceManagement deviceManagement = new DeviceManagement();
        private IntPtr deviceNotificationHandle;

        /// <summary>
        /// Keyed by device path, which keeps one HidDevice per path and lets a removal message find
        /// it.
        /// </summary>
        private readonly Dictionary<string, ILinkDevice> connectedDevices = new Dictionary<string, ILinkDevice>();
        internal Dictionary<string, ILinkDevice> ConnectedDevices => connectedDevices;

        internal event EventHandler<EventArgsLinkConnectivity> DeviceConnected;

        internal event EventHandler<EventArgsLinkConnectivity> DeviceDisconnected;

        #region Public functions

        internal HidDeviceManager(ushort vid, IEnumerable<ushort> pids, CommunicationProtocolMode protocolMode = CommunicationProtocolMode.Standard)
        {
            communicationProtocolMode = protocolMode;
            window = new HidWindow();
            formHandle = window.Handle;
            window.OnWinProc += OnWndProcMessage;
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            this.vid = vid;
            this.pids = new List<ushort>(pids);

            Hid.HidD_GetHidGuid(ref hidGuid);
        }

        /// <summary>
        /// Creates no HidWindow and no power subscription, so the owner of formHandle has to pass
        /// WM_DEVICECHANGE messages to OnWndProcMessage, and nothing rescans on resume.
        /// </summary>
        internal HidDeviceManager(IntPtr formHandle, ushort vid, IEnumerable<ushort> pids, CommunicationProtocolMode protocolMode = CommunicationProtocolMode.Standard)
        {
            communicationProtocolMode = protocolMode;
            this.formHandle = formHandle;

            this.vid = vid;
            this.pids = new List<ushort>(pids);

            Hid.HidD_GetHidGuid(ref hidGuid);
        }

        /// <summary>
        /// Registers on formHandle, then connects devices already present; a device seen by both
        /// the scan and a notification is added once because ConnectDevice checks the dictionary.
        /// </summary>
        public void Start()
        {
            deviceManagement.RegisterForDeviceNotifications(formHandle, hidGuid, ref deviceNotificationHandle);
            SearchUsbDevices();
        }

        private void SearchUsbDevices()
        {
            // FindDeviceFromGuid fills at most 128 path and hierarchy id pairs.
            var devicePathName = new string[128];
            var hierarchyId = new string[128];

            if (!DeviceManagement.FindDeviceFromGuid(
                                        hidGuid
                                        , ref devicePathName
                                        , ref hierarchyId))
            {
                return;
            }
            var memberIndex = 0;
            // Stops at the first empty slot or after 128 entries; for example, 3 found paths
            // connect indices 0 to 2 and stop at the null in slot 3.
            do
            {
                var thisDevicePathName = devicePathName[memberIndex];
                var thisDeviceHierarchyId = hierarchyId[memberIndex];
                ConnectDevice(thisDevicePathName, thisDeviceHierarchyId);
                memberIndex += 1;
            }
            while (memberIndex != devicePathName.Length && devicePathName[memberIndex] != null);
        }

        #endregion

        #region Handle device notifications

        internal void OnWndProcMessage(ref System.Windows.Forms.Message m)
        {
            if (m.Msg != Win32Constants.WM_DEVICECHANGE)
            {
                return;
            }

            // An arrival message carries only the path, so all HID paths are listed again to find
            // its hierarchy id; if the path is not among them the id stays empty.
            if (m.WParam.ToInt64() == Win32Constants.DBT_DEVICEARRIVAL)
            {
                var devicePathName = deviceManagement.GetDevicePathName(m);
                // Find out if it is a USB device
                if (devicePathName != string.Empty)
                {
                    var hidGuid = new Guid();
                    Hid.HidD_GetHidGuid(ref hidGuid);
                    var pathName = new string[128];
                    var hierarchy = new string[128];

                    DeviceManagement.FindDeviceFromGuid(hidGuid, ref pathName, ref hierarchy);
                    string hierarchyId = string.Empty;
                    for (var i = 0; i < pathName.Length; i++)
                    {
                        // Exact, case-sensitive string match.
                        if(pathName[i] == devicePathName)
                        {
                            hierarchyId = hierarchy[i];
                            break;
                        }
                    }

                    ConnectDevice(devicePathName, hierarchyId);
                }
            }
            else if (m.WParam.ToInt64() == Win32Constants.DBT_DEVICEREMOVECOMPLETE)
            {
                var devicePathName = deviceManagement.GetDevicePathName(m);

                // Find out if it is a USB device
                if (devicePathName != string.Empty)
                {
                    RemoveDevice(devicePathName);
                }
            }
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // On resume every device is removed with its disconnect event and the bus is scanned
            // again; the keys are copied first because RemoveDevice changes the dictionary.
            if (e.Mode == PowerModes.Resume)
            {
                //Power resume, all device connections are cancelled.
                foreach (var devicePathName in connectedDevices.Keys.ToList())
                {
                    RemoveDevice(devicePathName);
                }
                SearchUsbDevices();
            }
        }
        #endregion

        #region Private methods

        private void ConnectDevice(string devicePathName, string hierarchyId)
        {
            if (connectedDevices.ContainsKey(devicePathName))
            {
                return;
            }

            var linkDevice = new HidDevice(devicePathName, vid, pids, communicationProtocolMode, hierarchyId);
            // A path that cannot be opened or belongs to another vendor or product is dropped
            // without an event and tried again on the next arrival or scan.
            if (!linkDevice.Connected)
            {
                return;
            }

            connectedDevices.Add(devicePathName, linkDevice);
            OnPropertyChanged("ConnectedDevices");
            OnDeviceConnected(linkDevice);
        }

        private void RemoveDevice(string devicePathName)
        {
            if (!connectedDevices.TryGetValue(devicePathName, out var linkDevice))
            {
                return;
            }

            // Handles are closed before the dictionary and subscribers hear of the removal.
            linkDevice.Disconnect();

            connectedDevices.Remove(devicePathName);
            OnPropertyChanged("ConnectedDevices");
            OnDeviceDisconnected(linkDevice);
        }

        /// <summary>
        /// Raises the DeviceConnected event.
        /// </summary>
        void OnDeviceConnected(HidDevice linkDevice)
        {
            DeviceConnected?.Invoke(this, new EventArgsLinkConnectivity(linkDevice));
        }

        void OnDeviceDisconnected(ILinkDevice linkDevice)
        {
            DeviceDisconnected?.Invoke(this, new EventArgsLinkConnectivity(linkDevice));
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Stops notifications and power events, then closes every device; the dictionary keeps
            // its entries and no DeviceDisconnected events are raised.
            deviceManagement.StopReceivingDeviceNotifications(deviceNotificationHandle);

            if (window != null)
            {
                window.OnWinProc -= OnWndProcMessage;
                window.Close();
            }
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;

            DisconnectDevices();
        }

        private void DisconnectDevices()
        {
            foreach (var device in connectedDevices)
            {
                var linkDevice = device.Value;
                linkDevice?.Disconnect();
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This enables any potential subscribers to figure out when a property on this class has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
