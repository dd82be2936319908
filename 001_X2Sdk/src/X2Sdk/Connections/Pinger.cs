/*
 * Runs an action every 5 s on a background thread and raises PingFailed once when it throws, then
 * stops. Callers can suspend it during transfers, pause it for one interval, or mark the current
 * ping so that its failure is ignored.
 */
using System;
using System.Threading;

namespace X2Sdk.Connections
{
    internal class Pinger
    {
        private const int pingInterval = 5000;

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private readonly Action pingAction;
        private readonly Thread thread;
        private bool isActive;
        private bool isSuspended;
        private bool willIgnoreFailedPing;
        /// <summary>
        /// Pings are skipped until this time; the default, DateTime.MinValue, means no pause.
        /// </summary>
        private DateTime pauseEnd;

        public event EventHandler PingFailed;


        public Pinger(Action pingAction)
        {
            thread = new Thread(PingThreadMain) {IsBackground = true};
            this.pingAction = pingAction;
        }

        /// <summary>
        /// Call this only once: the thread is created in the constructor and cannot be started
        /// again.
        /// </summary>
        public void Start()
        {
            isActive = true;
            thread.Start();
        }

        public void Stop()
        {
            // Only clears the flag; the thread exits after its current sleep or ping.
            isActive = false;
        }

        public void Suspend()
        {
            isSuspended = true;
        }

        public void Resume()
        {
            isSuspended = false;
        }

        public void Pause()
        {
            pauseEnd = DateTime.Now.AddMilliseconds(pingInterval);
        }

        public void IgnoreCurrentPing()
        {
            willIgnoreFailedPing = true;
        }

        private void OnPingFailed()
        {
            PingFailed?.Invoke(this, new EventArgs());
            // Clearing isActive after raising the event ends the thread's loop, so failure is
            // reported only once.
            isActive = false;
        }

        private void PingThreadMain()
        {
            while (isActive)
            {
                try
                {
                    if (!isSuspended && DateTime.Now > pauseEnd)
                    {
                        // Reset before each ping, so IgnoreCurrentPing covers only the ping that
                        // is starting or running.
                        willIgnoreFailedPing = false;
                        pingAction();
                    }

                    Thread.Sleep(pingInterval);
                }
                catch (ThreadAbortException)
                {
                    // no-op, the thread is being aborted
                }
                catch (Exception)
                {
                    // An ignored failure skips the sleep, so the next ping starts right away.
                    if (willIgnoreFailedPing || isSuspended || !isActive)
                    {
                        log.Debug($"Ignoring PING START FAILED with {nameof(pingInterval)}={pingInterval}");
                        continue;
                    }

                    log.Debug($"PING START FAILED with {nameof(pingInterval)}={pingInterval}");
                    OnPingFailed();
                }
            }
        }
    }
}
