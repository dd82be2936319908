/*
 * Runs a repeating Bluetooth inquiry on a background task. Each round discovers up to ten nearby
 * devices, keeps those whose names start with the prefix, reports them to the manager, then waits
 * one second. This repeats until the scan window ends or Stop is called. A thirty-second timer
 * guards each inquiry; when it fires, the manager hears of a timeout and the scan stops. When the
 * task ends, the manager receives OnScanFinished. The locks and the end time are static, so every
 * instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InTheHand.Net.Sockets;
using NLog;

namespace HidLib.Bth
{
    internal class DeviceScanner
    {
        private readonly string deviceNamePrefix;
        /// <summary>
        /// Milliseconds allowed for one inquiry round.
        /// </summary>
        private const double maxTimeout = 30 * 1000;
        private const int maxDevices = 10;
        /// <summary>
        /// Seconds to wait between rounds.
        /// </summary>
        private const int retryInterval = 1;
        private static readonly object lockWait = new object();
        private static readonly object lockActive = new object();
        private static readonly object lockEndTime = new object();
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private static DateTime scanEndTime;
        private System.Timers.Timer timer;
        private readonly BthDeviceManager manager;


        public bool Active { get; private set; }


        public DeviceScanner(BthDeviceManager manager, string deviceNamePrefix)
        {
            this.manager = manager;
            this.deviceNamePrefix = deviceNamePrefix;
        }



        /// <summary>
        /// Stopps the discovery of any device immediately.
        /// </summary>
        public void Stop()
        {
            lock (lockActive)
            {
                // Only the first Stop after a start does any work. Active is cleared before the
                // waiter is woken, so the loop sees it.
                if (Active == false)
                    return;

                Active = false;
            }

            // Pulse wakes the task from its one-second wait so it exits promptly. An inquiry
            // already in progress is not interrupted, and the task exits after it returns.
            CancelScanWaiter();
            StopTimeoutTimer();
        }


        /// <summary>
        /// Discover X2 Bluetooth devices.
        /// </summary>
        public void Start(int duration)
        {
            lock (lockActive)
            {
                // A Start during a running scan resets the end to duration seconds from now
                // instead of starting a second task. Example: Start(20), then Start(5) ten seconds
                // later, ends the scan at about fifteen seconds.
                if (Active)
                {
                    lock (lockEndTime)
                        scanEndTime = DateTime.Now.AddSeconds(duration);
                    return;
                }

                Active = true;
            }

            Task.Run(() =>
            {
                try
                {
                    // Wakes any thread still waiting on lockWait before this scan starts; with no
                    // waiter, Pulse does nothing.
                    CancelScanWaiter();

                    lock (lockEndTime)
                        scanEndTime = DateTime.Now.AddSeconds(duration);

                    do
                    {
                        // The inquiry blocks. Results from a round during which Stop ran are
                        // dropped by the check below.
                        var x2DeviceList = ScanDevices().Where(device => IsDeviceName(device.DeviceName)).ToList();

                        if (Active == false)
                            return;

                        NotifyDevicesDiscovered(x2DeviceList);

                        if (Active == false)
                            return;

                        // Released after one second or earlier by a Pulse from Stop or the next
                        // Start.
                        lock (lockWait)
                            Monitor.Wait(lockWait, TimeSpan.FromSeconds(retryInterval));

                    } while (Active && DateTime.Now < scanEndTime);
                }
                finally
                {
                    // Runs on normal exit, after Stop and on exceptions. A timed-out scan
                    // therefore reports both ScanningTimedOut and ScanFinished.
                    Active = false;
                    NotifyScanFinished();
                }
            });
        }


        private static void CancelScanWaiter()
        {
            lock (lockWait)
                Monitor.Pulse(lockWait);
        }


        private BluetoothDeviceInfo[] ScanDevices()
        {
            // Each round creates a new timer and replaces the field's previous reference.
            StartTimeoutTimer();

            var deviceInfoList = DiscoverDevices();

            StopTimeoutTimer();

            return deviceInfoList;
        }


        private static BluetoothDeviceInfo[] DiscoverDevices()
        {
            log.Debug("DiscoverDevices");

            var deviceInfoList = new BluetoothClient().DiscoverDevices(maxDevices);

            var messageLog = (deviceInfoList == null || deviceInfoList.Length == 0) ? "No found." : "Found: ";

            if (deviceInfoList != null && deviceInfoList.Length != 0)
                foreach (var info in deviceInfoList)
                    messageLog += $"\r\n{info.DeviceName}";

            log.Debug($"DiscoverDevices ready, {messageLog}");

            return deviceInfoList;
        }


        private bool IsDeviceName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;

            // Only names beginning with the prefix given to the manager count as target devices.
            return name.StartsWith(deviceNamePrefix);
        }


        private void StartTimeoutTimer()
        {
            timer = new System.Timers.Timer(maxTimeout);
            timer.Elapsed += OnTimeElapsed;
            timer.Enabled = true;
            timer.Start();
        }


        private void StopTimeoutTimer()
        {
            if (timer == null || timer.Enabled == false)
                return;

            timer.Stop();
            timer.Enabled = false;
        }


        /// <summary>
        /// Runs on a timer thread while the inquiry may still block. Notifying before Stop keeps
        /// Active true, so NotifyScanningTimedOut reaches the manager.
        /// </summary>
        private void OnTimeElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            StopTimeoutTimer();
            NotifyScanningTimedOut();
            Stop();
        }


        private void NotifyScanningTimedOut()
        {
            if (Active)
                manager.OnScanningTimedOut();
        }


        private void NotifyScanFinished()
        {
            manager.OnScanFinished();
        }


        private void NotifyDevicesDiscovered(List<BluetoothDeviceInfo> devices)
        {
            if (Active)
                manager.OnDevicesDiscovered(devices);
        }
    }
}
