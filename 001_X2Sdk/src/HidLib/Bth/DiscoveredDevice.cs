/*
 * An immutable name and address pair for one device found in a scan, as listed in DevicesChanged.
 * The constructor rejects a null or empty name or address with ArgumentException.
 */
using System;

namespace HidLib.Bth
{
    internal class DiscoveredDevice
    {
        public string Name { get; private set; }

        public string Address { get; private set; }


        internal DiscoveredDevice(string name, string address)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("name");

            if (string.IsNullOrEmpty(address))
                throw new ArgumentException("address");

            Name = name;
            Address = address;
        }
    }
}
