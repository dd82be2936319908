/*
 * Wraps the devices from one discovery round in a read-only view for subscribers. A null list
 * throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace HidLib.Bth
{
    internal class EventArgsDevicesDiscovered : EventArgs
    {
        public ReadOnlyCollection<DiscoveredDevice> Devices { get; private set; }


        public EventArgsDevicesDiscovered(List<DiscoveredDevice> devices)
        {
            if (devices == null)
                throw new ArgumentNullException("devices");

            Devices = devices.AsReadOnly();
        }
    }
}
