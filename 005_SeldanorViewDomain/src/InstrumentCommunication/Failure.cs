/*
 * Lists the failure reasons for instrument connections: Bluetooth, USB and Ethernet connection
 * problems, scan timeouts, incompatible base units, lost connections, background exceptions and
 * already connected sessions.
 */
namespace Seldanor.View.Domain.InstrumentCommunication
{
    public enum Failure
    {
        BluetoothErrorAlreadyConnected,
        BluetoothErrorConnectionFailedUnknownReason,
        BluetoothTooManyConnections,
        ScanningProcessTimedout,
        BaseUnitDistantOrAdapterNotAttached,
        BaseUnitConnectedOtherPcBth,
        BaseUnitConnectedOtherPcUsb,
        ConnectionFailUnknownReason,
        BaseUnitNotCompatibleWithRsView,
        BackgroundException,
        ConnectionLost,
        EthernetUnreachable,
        EthernetNotCompatible,
        SessionAlreadyConnected
    }
}
