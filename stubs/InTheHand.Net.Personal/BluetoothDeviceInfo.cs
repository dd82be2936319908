// Stand-in for the 32feet.NET Bluetooth library (InTheHand.Net.Personal): only the members
// HidLib.Bth calls, written for a machine with no Bluetooth radio.
using System;

namespace InTheHand.Net.Sockets
{
    /// <summary>
    /// A remote device known by its address. With no radio to ask, its name is the address text.
    /// </summary>
    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address)
        {
            DeviceAddress = address;
            DeviceName = address.ToString();
        }

        public BluetoothAddress DeviceAddress { get; }

        public string DeviceName { get; }

        public override bool Equals(object obj)
        {
            return obj is BluetoothDeviceInfo other && other.DeviceAddress == DeviceAddress;
        }

        public override int GetHashCode()
        {
            return DeviceAddress.GetHashCode();
        }
    }
}
