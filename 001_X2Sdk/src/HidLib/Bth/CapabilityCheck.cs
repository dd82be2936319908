/*
 * Checks once a second whether any Bluetooth radio exists and tells the owning manager about it.
 * The Capable setter notifies on every change of value. It also notifies on the first result after
 * each Start, so a fresh start yields one notification even when nothing changed.
 */
using System;
using System.Linq;
using InTheHand.Net.Bluetooth;

namespace HidLib.Bth
{
    internal class CapabilityCheck
    {
        private const int retryInterval = 1000;
        /// <summary>
        /// Static, so radio enumeration is serialized across all instances and timer ticks.
        /// </summary>
        private static readonly object capabilityLock = new object();
        private System.Timers.Timer timer;
        private bool startedNewCheck;
        private bool capable;
        private readonly BthDeviceManager manager;

        public bool Capable
        {
            get => capable;
            private set
            {
                // Example: after Start, a radio still present turns true into true, yet it
                // notifies because startedNewCheck is set. Later ticks with the same value stay
                // quiet.
                var capableKeep = capable;
                capable = value;

                if (startedNewCheck || capable != capableKeep)
                    NotifyCapabilityChanged();

                startedNewCheck = false;
            }
        }

        public CapabilityCheck(BthDeviceManager manager)
        {
            this.manager = manager;
        }

        public void Start()
        {
            startedNewCheck = true;

            // If the timer is already running, Start only arms the flag so the next tick notifies;
            // no second timer is created.
            if (timer != null && timer.Enabled)
                return;

            Perform();

            timer = new System.Timers.Timer(retryInterval);
            timer.Elapsed += OnTimeElapsed;
            timer.Enabled = true;
            timer.Start();
        }


        public void Stop()
        {
            // Reports loss of capability before halting the timer. The manager then disconnects
            // its links and stops scanning.
            Capable = false;

            if (timer == null)
                return;

            timer.Enabled = false;
            timer.Stop();
        }


        private void OnTimeElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Perform();
        }


        private void Perform()
        {
            Capable = AnyRadio();
        }


        internal static bool AnyRadio()
        {
            lock (capabilityLock)
            {
                BluetoothRadio[] radios;

                try
                {
                    // Any failure to enumerate radios counts as having no radio.
                    radios = BluetoothRadio.GetAllRadios();
                }
                catch (Exception)
                {
                    return false;
                }

                return radios != null && radios.Any();
            }
        }


        private void NotifyCapabilityChanged()
        {
            manager.OnCapabilityChanged();
        }
    }
}
