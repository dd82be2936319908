/*
 * Keeps the application's list of R1 devices in step with USB connections as they come and go.
 * Start registers vendor 0x24D9 with the single product id R1Pid and subscribes to the connection
 * events. Each new connection is opened on a worker thread and wrapped in an R1Device. A lost
 * connection has its device disposed and removed. usbDevices maps connections to devices under
 * usbDevicesLock, which also stops the same connection from being added twice.
 */
using HidLib;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace R1Sdk.Device
{
    public class DeviceManager
    {
        private const ushort R1Pid = 0x452;
        /// <summary>
        /// Devices exposes this list read-only; the list is changed only inside usbDevicesLock.
        /// </summary>
        private readonly Collection<IDevice> devices = new Collection<IDevice>();
        private readonly Dictionary<UsbConnection, IDevice> usbDevices = new Dictionary<UsbConnection, IDevice>();
        private readonly object usbDevicesLock = new object();

        private DeviceManager()
        {
            Devices = new ReadOnlyCollection<IDevice>(devices);
        }

        public ReadOnlyCollection<IDevice> Devices { get; }

        public event Action<IDevice> DeviceAdded;
        public event Action<IDevice> DeviceRemoved;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public void Start()
        {
            UsbConnectionManager.Initialize(0x24D9, new ushort[] { R1Pid });
            UsbConnectionManager.Instance.ConnectionAvailable += InstanceConnectionAvailable;
            UsbConnectionManager.Instance.ConnectionUnavailable += InstanceConnectionUnavailable;
        }

        private void InstanceConnectionUnavailable(UsbConnection connection)
        {
            lock (usbDevicesLock)
            {
                if (!usbDevices.TryGetValue(connection, out var device))
                {
                    return;
                }

                usbDevices.Remove(connection);
                RemoveDevice(device);
            }
        }

        private void InstanceConnectionAvailable(UsbConnection connection)
        {
            // Opening runs on the thread pool, so DeviceAdded fires on a worker thread while the
            // lock is still held.
            Task.Run(() =>
            {
                lock (usbDevicesLock)
                {
                    if (usbDevices.TryGetValue(connection, out _))
                    {
                        return;
                    }

                    // A connection that fails to open is dropped without an event and is not
                    // remembered, so a later availability event tries it again.
                    connection.Open();
                    if (!connection.IsOpen)
                    {
                        return;
                    }

                    var device = new R1Device(connection);

                    usbDevices.Add(connection, device);
                    AddDevice(device);
                }
            });
        }

        private void AddDevice(IDevice device)
        {
            devices.Add(device);
            DeviceAdded?.Invoke(device);
            Log.Info($"Added device {device.SerialNumber}.");
            // Makes WPF command bindings re-evaluate CanExecute after the list changed.
            CommandManager.InvalidateRequerySuggested();
        }

        private void RemoveDevice(IDevice device)
        {
            // Disposed before it leaves the list, so DeviceRemoved handlers receive a device that
            // is already disposed.
            device.Dispose();
            devices.Remove(device);
            DeviceRemoved?.Invoke(device);
            Log.Info($"Removed device {device.SerialNumber}.");
            CommandManager.InvalidateRequerySuggested();
        }

        private static readonly Lazy<DeviceManager> LazyDeviceManager =
            new Lazy<DeviceManager>(() => new DeviceManager());

        /// <summary>
        /// Reads the Lazy value during type initialization, so the one shared instance is created
        /// then.
        /// </summary>
        public static DeviceManager Instance { get; } = LazyDeviceManager.Value;
    }
}
