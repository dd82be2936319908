using HidLib;

namespace X2Sdk.Connections
{
    /// <summary>
    /// A connection to a base unit connected to the PC over USB.
    /// </summary>
    public class UsbSdkConnection : HidSdkConnection
    {
        /// <summary>
        /// UsbConnectionManager creates these on plug-in and sets no Name.
        /// </summary>
        internal UsbSdkConnection(ILinkDevice device)
            : base(device)
        {
        }
    }
}
