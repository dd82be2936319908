using System;

namespace HidLib
{
    /// <summary>
    /// A link device that was connected or disconnected.
    /// </summary>
    internal class EventArgsLinkConnectivity : EventArgs
    {
        public ILinkDevice LinkDevice { get; private set; }

        public EventArgsLinkConnectivity(ILinkDevice linkDevice)
        {
            LinkDevice = linkDevice;
        }
    }
}
