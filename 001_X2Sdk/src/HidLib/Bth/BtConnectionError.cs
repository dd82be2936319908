/*
 * Enumerates connection error kinds; Unknown is the zero default value.
 */
namespace HidLib.Bth
{
    enum BtConnectionError
    {
        Unknown,
        AlreadyConnected,
        DeviceManagerNotActive,
        NoCapability
    }
}
