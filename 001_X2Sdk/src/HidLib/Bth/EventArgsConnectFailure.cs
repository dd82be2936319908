/*
 * Carries the device name and exception for a failed connection attempt. Both are required: a null
 * exception, checked first, or a null name throws ArgumentNullException.
 */
using System;

namespace HidLib.Bth
{
    internal class EventArgsConnectFailure : EventArgs
    {
        public Exception Exception { get; private set; }

        public string DeviceName { get; private set; }

        public EventArgsConnectFailure(string deviceName, Exception exception)
        {
            Exception = exception ?? throw new ArgumentNullException("exception");
            DeviceName = deviceName ?? throw new ArgumentNullException("deviceName");
        }
    }
}
