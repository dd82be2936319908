/*
 * Coordinates Bluetooth for the SDK. A CapabilityCheck polls for a radio, a DeviceScanner
 * repeatedly discovers devices whose names start with a prefix, and connections are opened by name
 * to a discovered device or by MAC address. The scanner and the check call back into the internal
 * On methods. Scan events are relayed only while Active; capability changes are relayed
 * regardless. Start must precede discovery or connecting, and Stop disconnects every link and
 * halts both helpers. Both device lists are touched from background callbacks and guarded by
 * lockConn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using NLog;

namespace HidLib.Bth
{
    internal class BthDeviceManager
    {
        /// <summary>
        /// These identifiers are handed to every BthDevice created here, which exposes them as
        /// VendorId and ProductId.
        /// </summary>
        private const ushort vid = 9433;
        private const ushort pid = 2510;

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly object lockConn = new object();
        private readonly List<BluetoothDeviceInfo> discoveredDeviceInfoList = new List<BluetoothDeviceInfo>();
        private readonly List<BthDevice> connectedDevices = new List<BthDevice>();
        private readonly CapabilityCheck capabilityCheck;
        private readonly DeviceScanner deviceScanner;
        private bool active;

        /// <summary>
        /// The setter raises ActivationChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool Active
        {
            get => active;
            private set
            {
                active = value;
                OnActivationChanged();
            }
        }

        public bool ScanInProgress => deviceScanner.Active;

        public bool Capable => capabilityCheck.Capable;

        public event EventHandler<EventArgsLinkConnectivity> DeviceDisconnected;

        /// <summary>
        /// Informs the caller that scanning for nearby Bluetooth devices has timed out.
        /// </summary>
        public event EventHandler ScanningTimedOut;

        public event EventHandler ScanFinished;

        public event EventHandler CapabilityChanged;

        /// <summary>
        /// Informs the caller about nearby X2 Bluetooth devices discovered by the scanner.
        /// </summary>
        public event EventHandler<EventArgsDevicesDiscovered> DevicesChanged;

        public event EventHandler ActivationChanged;


        public BthDeviceManager(string deviceNamePrefix)
        {
            // Both helpers keep a reference to this manager so they can call back into it.
            capabilityCheck = new CapabilityCheck(this);
            deviceScanner = new DeviceScanner(this, deviceNamePrefix);
        }


        public void Start()
        {
            log.Debug("Starting Bluetooth");
            Active = true;
            // When the check is not already running, Start performs one radio check right away, so
            // Capable is set before this returns. The check then repeats every second on a timer
            // thread.
            capabilityCheck.Start();
        }


        /// <summary>
        /// Called from bth device scanner when timeout.
        /// </summary>
        internal void OnScanningTimedOut()
        {
            if (!Active)
                return;

            ScanningTimedOut?.Invoke(this, null);
        }


        /// <summary>
        /// Called from bth device scanner when scan is finished.
        /// </summary>
        internal void OnScanFinished()
        {
            if (!Active)
                return;

            ScanFinished?.Invoke(this, null);
        }


        /// <summary>
        /// Called from bth capability check.
        /// </summary>
        internal void OnCapabilityChanged()
        {
            // When capability is lost, each open link is disconnected first. Each link then
            // reaches BthDeviceLinkDisconnected and raises DeviceDisconnected. Scanning stops
            // before CapabilityChanged subscribers hear about it.
            if (!Capable)
            {
                Disconnect();
                deviceScanner.Stop();
            }

            CapabilityChanged?.Invoke(this, null);
        }


        private void OnActivationChanged()
        {
            ActivationChanged?.Invoke(this, null);
        }


        internal void OnDevicesDiscovered(List<BluetoothDeviceInfo> deviceInfoList)
        {
            // Each reported device replaces any earlier entry with the same address, so repeated
            // rounds leave no duplicates. The event lists only this round's devices, not
            // everything gathered so far, and is raised outside the lock.
            var list = new List<DiscoveredDevice>();

            lock (lockConn)
            {
                foreach (var info in deviceInfoList)
                {
                    discoveredDeviceInfoList.RemoveAll(x => x.DeviceAddress == info.DeviceAddress);
                    discoveredDeviceInfoList.Add(info);
                    list.Add(new DiscoveredDevice(info.DeviceName, info.DeviceAddress.ToString()));
                }
            }

            DevicesChanged?.Invoke(this, new EventArgsDevicesDiscovered(list));
        }


        /// <summary>
        /// Starts discovering X2 devices for the given duration in seconds.
        /// </summary>
        public void StartDiscovery(int duration)
        {
            // Returns silently when there is no radio or the manager is inactive.
            if (!Capable)
                return;

            if (!Active)
                return;

            // The list is cleared only for a fresh scan. When a scan is already running,
            // deviceScanner.Start just moves the end time, so earlier findings are kept.
            if (!ScanInProgress)
                lock (lockConn)
                    discoveredDeviceInfoList.Clear();

            deviceScanner.Start(duration);
        }


        public void StopDiscovery()
        {
            log.Info("StopDiscovery");
            deviceScanner.Stop();
        }


        /// <summary>
        /// Tries to connect to a discovered device with a specific name.
        /// If device was not scanned the parameter macAddress must be supplied.
        /// </summary>
        public BthDevice ConnectToDevice(string deviceName, string macAddress = null)
        {
            // Throws BtConnectionException with a matching error code when the manager is
            // inactive, when there is no radio, or when the name is already connected.
            if (!Active)
                throw new BtConnectionException("The device manager is not active.", BtConnectionError.DeviceManagerNotActive);

            if (!Capable)
                throw new BtConnectionException("No Bluetooth capability detected.", BtConnectionError.NoCapability);

            lock (lockConn)
            {
                // The duplicate check compares device names through BthDevice.ToString. A second
                // device with the same name is refused even if its address differs.
                if (connectedDevices.Find(x => x.ToString() == deviceName) != null)
                    throw new BtConnectionException("The device is already connected.", BtConnectionError.AlreadyConnected);

                // The first discovered entry with that name is used. If there is none, a device
                // info is built from macAddress alone.
                var info = discoveredDeviceInfoList
                    .Find(x => x.DeviceName == deviceName);

                if (info == null)
                {
                    log.Info($"Connecting to non-discovered device: {macAddress}");
                    info = new BluetoothDeviceInfo(BluetoothAddress.Parse(macAddress));
                }

                var device = new BthDevice(info, vid, pid);
                // The handler is attached before Connect. Connect runs while holding lockConn, so
                // discovery callbacks and other connects wait for it. If Connect throws, the
                // device is not added and the exception reaches the caller.
                device.LinkDisconnected += BthDeviceLinkDisconnected;
                device.Connect();
                connectedDevices.Add(device);
                return device;
            }
        }


        public void Dispose()
        {
            Stop();
        }

        public void Stop()
        {
            log.Debug("Stopping Bluetooth");
            Active = false;
            Disconnect();
            deviceScanner.Stop();
            capabilityCheck.Stop();
        }


        /// <summary>
        /// Removes only the first discovered entry with that name. Open connections are left alone.
        /// </summary>
        public void ForgetDevice(string name)
        {
            lock (lockConn)
            {
                log.Debug("ForgetDevice " + name);

                var info = discoveredDeviceInfoList
                    .FirstOrDefault(x => x.DeviceName == name);

                if (info != null)
                    discoveredDeviceInfoList.Remove(info);
            }
        }

        private void Disconnect()
        {
            // The ToArray snapshot is needed because each Disconnect synchronously raises
            // LinkDisconnected. That handler removes the device from connectedDevices on the same
            // thread, and the lock allows this because Monitor locks are reentrant. Enumerating
            // the live list would fail.
            lock (lockConn)
                foreach (var device in connectedDevices.ToArray())
                    device.Disconnect();
        }


        /// <summary>
        /// Removes its own handler and drops the device from the connected list before passing the
        /// event on, so each link is reported once.
        /// </summary>
        private void BthDeviceLinkDisconnected(object sender, EventArgsLinkConnectivity args)
        {
            if (args == null)
                throw new ArgumentNullException("args");

            if (!(args.LinkDevice is BthDevice bthDevice))
                throw new ArgumentException();

            log.Info("BthDeviceLinkDisconnected: {0}", bthDevice.Info.DeviceName);
            bthDevice.LinkDisconnected -= BthDeviceLinkDisconnected;

            lock (lockConn)
                connectedDevices.Remove(bthDevice);

            DeviceDisconnected?.Invoke(this, args);
        }
    }
}
