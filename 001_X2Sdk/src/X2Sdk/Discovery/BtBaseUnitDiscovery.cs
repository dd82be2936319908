using System;
using System.Collections.ObjectModel;
using HidLib.Bth;
using NLog;
using X2Sdk.Interfaces;
using System.Linq;
using System.Threading.Tasks;
using X2Sdk.Connections;

namespace X2Sdk.Discovery
{
    /// <summary>
    /// Discovers base units over Bluetooth.
    /// </summary>
    /// <seealso cref="X2Sdk.Interfaces.IBaseUnitDiscovery" />
    public class BtBaseUnitDiscovery : IBaseUnitDiscovery, IDisposable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        
        private ReadOnlyCollection<IDiscoveredBaseUnit> discoveredBaseUnits;
        /// <summary>
        /// The device manager is a shared singleton, so every discovery instance subscribes to the
        /// same device events.
        /// </summary>
        private readonly BthDeviceManager deviceManager = BtConnectionManager.Instance.DeviceManager;

        public Type DiscoveredBaseUnitType { get { return typeof(BtDiscoveredBaseUnit); } }

        public bool IsSearching { get { return deviceManager.ScanInProgress; } }
        
        /// <summary>
        /// Occurs when base units have been discovered.
        /// </summary>
        public event EventHandler<ReadOnlyCollection<IDiscoveredBaseUnit>> BaseUnitsDiscovered;

        /// <summary>
        /// Occurs when a search operation has been finished.
        /// </summary>
        public event EventHandler<ReadOnlyCollection<IDiscoveredBaseUnit>> SearchFinished;

        /// <summary>
        /// The handlers stay attached to the shared manager until Dispose, so an undisposed
        /// instance keeps receiving events.
        /// </summary>
        public BtBaseUnitDiscovery()
        {
            deviceManager.DevicesChanged += DeviceManagerDevicesChanged;
            deviceManager.ScanFinished += DeviceManagerScanFinished;
        }
        
        private void DeviceManagerDevicesChanged(object sender, EventArgsDevicesDiscovered e)
        {
            // Each change event rebuilds the whole list from the manager's current devices instead
            // of adding to it.
            var list = e.Devices.Select(x => new BtDiscoveredBaseUnit(x.Name, x.Address));
            discoveredBaseUnits = new ReadOnlyCollection<IDiscoveredBaseUnit>(list.ToList<IDiscoveredBaseUnit>());
            BaseUnitsDiscovered?.Invoke(this, discoveredBaseUnits);
        }

        private void DeviceManagerScanFinished(object sender, EventArgs e)
        {
            // This is null if the scan finished before any devices-changed event arrived.
            SearchFinished?.Invoke(this, discoveredBaseUnits);
        }

        /// <summary>
        /// Starts a search for <see cref="IDiscoveredBaseUnit">base units</see>.
        /// </summary>
        /// <param name="duration">The duration in seconds the search process shall last. Value of '-1' allows search with no timeout.</param>
        public void StartSearch(int duration = -1)
        {
            log.Debug("StartSearch: " + duration);

            // The manager is started lazily on the first search.
            if (!deviceManager.Active)
            {
                deviceManager.Start();
            }
            
            // Discovery runs on a worker thread so the caller does not block; an exception
            // rethrown here stays on the task and does not reach the caller.
            Task.Run(() =>
            {
                try
                {
                    deviceManager.StartDiscovery(duration);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }
            });
        }

        /// <summary>
        /// Cancels a search for base units.
        /// </summary>
        public void CancelSearch()
        {
            deviceManager.StopDiscovery();
        }

        /// <summary>
        /// Forgets the specified base unit.
        /// </summary>
        /// <param name="name">The name.</param>
        public void ForgetBaseUnit(string name)
        {
            deviceManager.ForgetDevice(name);
        }

        public void Dispose()
        {
            deviceManager.DevicesChanged -= DeviceManagerDevicesChanged;
            deviceManager.ScanFinished -= DeviceManagerScanFinished;
        }
    }
}
