using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using HidLib;

namespace R1Sdk.Device
{
    /// <summary>
    /// Manager for USB connections to meters, one per device path.
    /// </summary>
    /// <remarks>
    /// This class is a singleton, made by <see cref="Initialize"/> and then reached through
    /// <see cref="Instance"/>.
    /// </remarks>
    internal class UsbConnectionManager
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private static UsbConnectionManager instance;

        /// <summary>
        /// Keyed by device path. Connections are created on plug-in but not opened.
        /// </summary>
        private readonly Dictionary<string, UsbConnection> connections = new Dictionary<string, UsbConnection>();

        private readonly ushort vid;
        private readonly ushort[] pids;
        private HidDeviceManager deviceManager;

        public static UsbConnectionManager Instance => instance;

        /// <summary>
        /// Occurs when a meter is plugged in. Raised on the dispatcher thread.
        /// </summary>
        public event Action<UsbConnection> ConnectionAvailable;

        /// <summary>
        /// Occurs when a meter is unplugged, after its connection is closed. Raised on the
        /// dispatcher thread.
        /// </summary>
        public event Action<UsbConnection> ConnectionUnavailable;

        /// <summary>
        /// Uses the WPF application's dispatcher, or else the current thread's. Device search starts
        /// when that dispatcher runs, so handlers attached right after this call see every device.
        /// </summary>
        public static void Initialize(ushort vid, ushort[] pids)
        {
            instance = new UsbConnectionManager(vid, pids, Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher);
        }

        private UsbConnectionManager(ushort vid, ushort[] pids, Dispatcher dispatcher)
        {
            this.vid = vid;
            this.pids = pids;
            dispatcher.BeginInvoke((Action)InitializeInMainThread);
        }

        private void InitializeInMainThread()
        {
            deviceManager = new HidDeviceManager(vid, pids);
            deviceManager.DeviceConnected += DeviceManager_DeviceConnected;
            deviceManager.DeviceDisconnected += DeviceManager_DeviceDisconnected;
            deviceManager.Start();
        }

        private void DeviceManager_DeviceDisconnected(object sender, EventArgsLinkConnectivity e)
        {
            if (!(e.LinkDevice is HidDevice device))
            {
                return;
            }

            log.Info("USB device with path {0} disconnected.", device.PathName);
            if (!connections.TryGetValue(device.PathName, out var connection))
            {
                return;
            }

            connection.Close();
            connections.Remove(device.PathName);
            ConnectionUnavailable?.Invoke(connection);
        }

        private void DeviceManager_DeviceConnected(object sender, EventArgsLinkConnectivity e)
        {
            if (!(e.LinkDevice is HidDevice device))
            {
                return;
            }

            log.Info("USB device with path {0} connected.", device.PathName);
            if (connections.ContainsKey(device.PathName))
            {
                return;
            }

            // Not opened here; DeviceManager opens it.
            var connection = new UsbConnection(device);
            connections.Add(device.PathName, connection);
            ConnectionAvailable?.Invoke(connection);
        }
    }
}
