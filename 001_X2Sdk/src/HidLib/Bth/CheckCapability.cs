/*
 * Polls WMI every five seconds to decide whether Bluetooth is usable. A USB device with a listed
 * vendor and product ID must be attached, and a physical network adapter whose connection ID
 * contains "Bluetooth" must exist. The combined result is exposed as Capable, and PropertyChanged
 * fires only when it flips. Stop uses the timer that Start creates, so Start must run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Timers;

namespace HidLib.Bth
{
    internal class CheckCapability : INotifyPropertyChanged
    {
        private const int interval = 5000;
        private const string path = "Win32_USBDevice";
        private const string attrDeviceId = "deviceid";
        /// <summary>
        /// In WQL, the % wildcards match "Bluetooth" anywhere in the connection ID.
        /// </summary>
        private const string query =
            "SELECT * FROM Win32_NetworkAdapter Where PhysicalAdapter=True AND NetConnectionID LIKE '%Bluetooth%'";

        /// <summary>
        /// Compared, ignoring case, with the four characters that follow VID_ and PID_ in a USB
        /// device ID.
        /// </summary>
        private static readonly List<string> validVids = new List<string> { "0a5c" };
        private static readonly List<string> validPids = new List<string> { "21e8" };

        private System.Timers.Timer timer;
        private bool capable;

        public bool Capable
        {
            get => capable;
            private set => UpdateCapabilityState(value);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void UpdateCapabilityState(bool value)
        {
            // XOR is true only when the new value differs from the stored one.
            var changed = value ^ capable;

            capable = value;

            if (!changed)
                return;

            OnPropertyChanged("Capable");
        }

        public void Start()
        {
            // Writing the field directly raises no event on Start. The first check only runs after
            // one full interval, 5 seconds.
            capable = false;
            timer = new System.Timers.Timer(interval);
            timer.Elapsed += OnTimeElapsed;
            timer.Enabled = true;
            timer.Start();
        }

        public void Stop()
        {
            timer.Enabled = false;
            timer.Stop();
            timer.Dispose();
        }

        private void OnTimeElapsed(object sender, ElapsedEventArgs e)
        {
            TestCapability();
        }

        private void TestCapability()
        {
            var isAnyValidDongleAttached = AnyValidDongleAttached();
            // Both checks always run, even when no valid dongle was found.
            var isStackActivated = StackActivated();

            Capable = isAnyValidDongleAttached && isStackActivated;
        }

        private static bool StackActivated()
        {
            // The list holds one entry per readable attribute of each matching adapter. It is
            // therefore non-empty once an adapter matched and any of its attributes could be read.
            return WmiReader.GetProperties(query).Count > 0;
        }

        private static bool AnyValidDongleAttached()
        {
            var mc = new ManagementClass(path);
            var objCol = mc.GetInstances();

            foreach (var o in objCol)
            {
                // Example: for an ID containing "VID_1234&PID_5678", GetId returns "1234" and
                // "5678". Both must be in the lists for a match.
                var id = ((ManagementObject)o)[attrDeviceId].ToString();
                if (!IsValidVid(GetId(id, true)) || !IsValidPid(GetId(id, false)))
                    continue;

                return true;
            }

            return false;
        }

        private static string GetId(string deviceId, bool isVid)
        {
            var tag = isVid ? "VID_" : "PID_";
            var idx = deviceId.IndexOf(tag, StringComparison.Ordinal);
            // Skips the four-character tag and keeps the next four characters.
            return deviceId.Substring(idx + 4).Substring(0, 4);
        }

        private static bool IsValidVid(string vid)
        {
            if (string.IsNullOrEmpty(vid))
                return false;

            foreach (var v in validVids)
                if (v.Equals(vid, StringComparison.CurrentCultureIgnoreCase))
                    return true;

            return false;
        }

        private static bool IsValidPid(string pid)
        {
            if (string.IsNullOrEmpty(pid))
                return false;

            foreach (var v in validPids)
                if (v.Equals(pid, StringComparison.CurrentCultureIgnoreCase))
                    return true;

            return false;
        }

        #region Notifications

        private void OnPropertyChanged(string propertyName)
        {
            var changed = PropertyChanged;
            if (changed != null)
                changed(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion /* Notifications */
    }
}
