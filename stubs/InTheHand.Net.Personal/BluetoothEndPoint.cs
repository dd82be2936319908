// Stand-in for the 32feet.NET Bluetooth library (InTheHand.Net.Personal): only the members
// HidLib.Bth calls, written for a machine with no Bluetooth radio.
using System;

namespace InTheHand.Net
{
    /// <summary>
    /// A device address, service class and RFCOMM channel to connect to. With no radio, nothing
    /// connects to it.
    /// </summary>
    public class BluetoothEndPoint
    {
        public BluetoothEndPoint(BluetoothAddress address, Guid service, int port)
        {
        }
    }
}
