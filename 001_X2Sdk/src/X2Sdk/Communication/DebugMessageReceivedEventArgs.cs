/*
 * Event data holding a single debug message text for subscribers.
 */
using System;

namespace X2Sdk.Communication
{
    internal class DebugMessageReceivedEventArgs : EventArgs
    {
        public string DebugMessage { get; set; }
    }
}
