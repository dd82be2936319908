// Stand-in for the 32feet.NET Bluetooth library (InTheHand.Net.Personal): only the members
// HidLib.Bth calls, written for a machine with no Bluetooth radio.
using System;

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        /// <summary>
        /// The Serial Port Profile service class (assigned number 0x1101 on the Bluetooth base
        /// UUID).
        /// </summary>
        public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
    }
}
