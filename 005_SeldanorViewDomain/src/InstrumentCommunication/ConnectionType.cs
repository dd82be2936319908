namespace Seldanor.View.Domain.InstrumentCommunication
{
    /// <summary>
    /// None stands for no active connection and is not a transport.
    /// </summary>
    public enum ConnectionType
    {
        Usb,
        Bluetooth,
        Ethernet,
        None,
        // The names the GUI uses for the same connection types.
        BT = Bluetooth,
        Network = Ethernet,
        NotDefined = None
    }
}
