using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using HidLib;

namespace X2Sdk.Connections
{
    /// <summary>
    /// Manager for USB connections between SDK and base units.
    /// </summary>
    /// <remarks>
    /// This class is a singleton. You can get an instance through <see cref="Instance"/>.
    /// </remarks>
    public class UsbConnectionManager
    {
        /// <summary>
        /// USB vendor and product ids handed to HidDeviceManager.
        /// </summary>
        private const ushort vidSelvoDor = 0x24D9;
        private const ushort pidBaseUnit = 0x09CE;

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Uses the WPF application's dispatcher, or else the current thread's. If that thread
        /// never pumps messages, initialization never runs.
        /// </summary>
        private static readonly UsbConnectionManager instance =
            new UsbConnectionManager(Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher);

        /// <summary>
        /// Keyed by device path. Connections are created on plug-in but not opened.
        /// </summary>
        private readonly Dictionary<string, UsbSdkConnection> connections = new Dictionary<string, UsbSdkConnection>();

        private HidDeviceManager deviceManager;

        /// <summary>
        /// Gets the singleton instance of this class.
        /// </summary>
        public static UsbConnectionManager Instance => instance;

        /// <summary>
        /// Occurs when a USB base unit is connected.
        /// This event is raised on the main thread.
        /// </summary>
        public event Action<UsbSdkConnection> ConnectionAvailable;

        /// <summary>
        /// Occurs when a USB base unit is disconnected.
        /// This event is raised on the main thread.
        /// </summary>
        public event Action<UsbSdkConnection> ConnectionUnavailable;

        /// <summary>
        /// Gets a list of currently connected USB devices.
        /// </summary>
        public ReadOnlyCollection<UsbSdkConnection> AvailableConnections =>
            new ReadOnlyCollection<UsbSdkConnection>(connections.Values.ToList());

        private UsbConnectionManager(Dispatcher dispatcher)
        {
            // Deferred to the dispatcher thread so device events are raised there. Until it runs,
            // no devices are reported.
            dispatcher.BeginInvoke((Action) InitializeInMainThread);
        }

        private void InitializeInMainThread()
        {
            deviceManager = new HidDeviceManager(vidSelvoDor, new[]
            {
                pidBaseUnit
            }, CommunicationProtocolMode.Standard);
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
            // Devices with no connection here are ignored.
            connections.TryGetValue(device.PathName, out var connection);
            if (connection == null)
            {
                return;
            }

            log.Info("Closing USB connection to {0}.", device.PathName);
            // Closed before removal and before ConnectionUnavailable is raised.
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
            // Repeated connect reports keep the existing connection.
            if (connections.ContainsKey(device.PathName))
            {
                return;
            }

            // Not opened here; the subscriber calls Open.
            var connection = new UsbSdkConnection(device);
            connections.Add(device.PathName, connection);
            ConnectionAvailable?.Invoke(connection);
        }
    }
}
