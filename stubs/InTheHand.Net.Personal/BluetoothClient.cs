// Stand-in for the 32feet.NET Bluetooth library (InTheHand.Net.Personal): only the members
// HidLib.Bth calls, written for a machine with no Bluetooth radio.
using System;
using System.Net.Sockets;

namespace InTheHand.Net.Sockets
{
    /// <summary>
    /// An RFCOMM client on a machine without a Bluetooth radio: discovery finds nothing and a
    /// connect fails as for an unreachable device.
    /// </summary>
    public class BluetoothClient : IDisposable
    {
        private const int TimedOut = 10060;

        public bool Connected => false;

        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices)
        {
            return new BluetoothDeviceInfo[0];
        }

        public void Connect(BluetoothEndPoint remoteEP)
        {
            throw new SocketException(TimedOut);
        }

        public NetworkStream GetStream()
        {
            throw new InvalidOperationException("The client is not connected.");
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
