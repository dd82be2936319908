/*
 * A Bluetooth HID connection that behaves like its base, except that Open skips the
 * acknowledgement setup.
 */
using HidLib;
using X2Sdk.Communication.Commands;

namespace X2Sdk.Connections
{
    public class BtSdkConnection : HidSdkConnection
    {
        internal BtSdkConnection(ILinkDevice device, string name = null) : base(device, name)
        {
        }

        protected override void SetAck()
        {
            // no-op for Bluetooth
        }
    }
}
