/*
 * Finds base units over Bluetooth and HTTP, keeps the latest result of each search, and turns a
 * chosen unit, or any USB connection, into an ISdkConnection raised through ConnectionReady.
 * Callers construct it with a Dispatcher and then call InitHandler, which attaches to the USB
 * manager, the Bluetooth manager and both discoveries, then starts Bluetooth and a first search.
 * Discovery callbacks replace the matching list and post BaseUnitsChanged through the dispatcher.
 * SearchFinished is raised only once both discoveries are idle. ConnectionReady is raised on
 * whatever thread produced the connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using NLog;
using X2Sdk.Connections;
using X2Sdk.Discovery;
using X2Sdk.Exceptions;
using X2Sdk.Interfaces;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class BuConnectionHandler
    {
        public struct FoundBaseUnit
        {
            public string Name;
            public ConnectionType Type;

            public FoundBaseUnit(string name, ConnectionType type)
            {
                this.Name = name;
                this.Type = type;
            }
        }

		/// <summary>
		/// Builds a new snapshot on each get, with Bluetooth entries first and Ethernet entries
		/// after them. A unit reported by both discoveries appears twice, once per connection type.
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<FoundBaseUnit> FoundBaseUnits
		{
			get
			{
				List<FoundBaseUnit> lst = new List<FoundBaseUnit>();
				lst.AddRange(foundBtBaseUnits.Select(x =>
					new FoundBaseUnit(x.Name, ConnectionType.Bluetooth)));
				lst.AddRange(foundHttpBaseUnits.Select(x => 
					new FoundBaseUnit(x.Name, ConnectionType.Ethernet)));

				return new ReadOnlyCollection<FoundBaseUnit>(lst);
			}
		}

		/// <summary>
		/// True while either discovery is still running.
		/// </summary>
		public bool IsSearching { get { return httpBaseUnitDiscovery.IsSearching || btBaseUnitDiscovery.IsSearching; } }

		private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// Replaced as a whole by each Bluetooth discovery report, not merged.
        /// </summary>
        private readonly List<IDiscoveredBaseUnit> foundBtBaseUnits = new List<IDiscoveredBaseUnit>();
        private readonly List<IDiscoveredBaseUnit> foundHttpBaseUnits = new List<IDiscoveredBaseUnit>();
		private readonly HttpBaseUnitDiscovery httpBaseUnitDiscovery = new HttpBaseUnitDiscovery();
		private readonly BtBaseUnitDiscovery btBaseUnitDiscovery = new BtBaseUnitDiscovery();
        private readonly BtConnectionManager btConnectionManager = BtConnectionManager.Instance;
        /// <summary>
        /// Passed to both discoveries each time StartSearch runs.
        /// </summary>
        private const int maxSearchSeconds = 40;

        internal BuConnectionHandler(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Handlers are attached before existing USB connections are replayed, so a connection that
        /// shows up during the replay is still reported.
        /// </summary>
        internal void InitHandler()
        {
            UsbConnectionManager.Instance.ConnectionAvailable += UsbConnectionAvailable;
            btConnectionManager.CapabilityChanged += BtConnectionManagerCapabilityChanged;

            btBaseUnitDiscovery.BaseUnitsDiscovered += BtBaseUnitDiscoveryBaseUnitsDiscovered;
            btBaseUnitDiscovery.SearchFinished += BaseUnitDiscoverySearchFinished;

            httpBaseUnitDiscovery.BaseUnitsDiscovered += HttpBaseUnitDiscoveryBaseUnitsDiscovered;
            httpBaseUnitDiscovery.SearchFinished += BaseUnitDiscoverySearchFinished;

            HandleAlreadyConnectedBUs();
            // Bluetooth startup and the first search run on a background thread, so InitHandler
            // returns without waiting for StartBt.
            var bluetoothThread = new Thread(HandleConnection) { IsBackground = true };
            bluetoothThread.Start();
        }

        /// <summary>
        /// Sends every connection the USB manager already lists through the same path as a newly
        /// arrived one, so ConnectionReady subscribers also see them.
        /// </summary>
        private void HandleAlreadyConnectedBUs()
        {
            var connections = UsbConnectionManager.Instance.AvailableConnections;
            foreach (var connection in connections)
            {
                log.Debug("HandleAlreadyConnectedBUs ({0})", connection.Address);
                UsbConnectionAvailable(connection);
            }
        }

        /// <summary>
        /// Detaches from the process-wide USB manager instance when this object is finalized.
        /// </summary>
        ~BuConnectionHandler()
        {
            UsbConnectionManager.Instance.ConnectionAvailable -= UsbConnectionAvailable;
        }

        /// <summary>
        /// StartBt is called first, so the search only starts after it returns.
        /// </summary>
        private void HandleConnection()
        {
            btConnectionManager.StartBt();
            StartSearch();
        }

		/// <summary>
		/// An unknown name returns without effect. The discovery is told to forget the unit before
		/// the local entry is removed. If two entries share the name, SingleOrDefault throws.
		/// </summary>
		public void ForgetBaseUnit(string name, ConnectionType connectionType)
		{
			switch (connectionType)
			{
				case ConnectionType.Bluetooth:
					var btBaseUnit = foundBtBaseUnits.SingleOrDefault(x => x.Name == name);
					if (btBaseUnit == null)
						return;
					btBaseUnitDiscovery.ForgetBaseUnit(name);
					foundBtBaseUnits.Remove(btBaseUnit);
					break;
				case ConnectionType.Ethernet:
					var httpBaseUnit = foundHttpBaseUnits.SingleOrDefault(x => x.Name == name);
					if (httpBaseUnit == null)
						return;
					httpBaseUnitDiscovery.ForgetBaseUnit(name);
					foundHttpBaseUnits.Remove(httpBaseUnit);
					break;
			}
		}

		/// <summary>
		/// The Ethernet path runs synchronously and raises ConnectionReady on the caller's thread.
		/// The Bluetooth path runs on the thread pool. An Ethernet name not found, or an address
		/// that is neither an IP literal nor an absolute URI, does nothing and raises no failure.
		/// </summary>
		public void PrepareForConnection(string name, ConnectionType connectionType, string address=null, bool lastTimeManualConnect = false)
        {
            if (connectionType == ConnectionType.Ethernet)
            {
                if (address == null)
                {
                    var foundBaseUnit = foundHttpBaseUnits
                        .Find(x => x.Name == name) as HttpDiscoveredBaseUnit;
                    if (foundBaseUnit != null)
                    {
                        var connection = new HttpSdkConnection(foundBaseUnit.Address,
                                                               foundBaseUnit.Name);
                        OnConnectionReady(connection, lastTimeManualConnect);
                    }
                }
                else
                {
                    IPAddress ipAddress;
                    if (IPAddress.TryParse(address, out ipAddress))
                    {
                        var connection = new HttpSdkConnection(ipAddress, name);
                        OnConnectionReady(connection, lastTimeManualConnect);
                    }
                    else
                    {
                        Uri uri;
                        if (Uri.TryCreate(address, UriKind.Absolute, out uri))
                        {
                            var connection = new HttpSdkConnection(uri, name);
                            OnConnectionReady(connection, lastTimeManualConnect);
                        }
                    }
                }
            }
            else if (connectionType == ConnectionType.Bluetooth)
            {
                // ConnectionReady is raised from the pool thread with false, whatever
                // lastTimeManualConnect was.
                Task.Run(() =>
                {
                    try
                    {
                        var connection = btConnectionManager.CreateConnection(name, null);
                        OnConnectionReady(connection, false);
                    }
                    catch (ConnectionException ex)
                        when (ex.Error == ConnectionError.ConnectionAlreadyCreated)
                    {
                        log.Info("The device is already connected.");
                    }
                    catch (Exception ex)
                    {
                        OnConnectionFailed(name, Failure.BluetoothErrorConnectionFailedUnknownReason, ex,
                            ConnectionType.Bluetooth);
                    }
                });
            }
        }

        /// <summary>
        /// Picks Ethernet only if the HTTP list has the name. A name found by neither discovery
        /// therefore takes the Bluetooth path.
        /// </summary>
        public void PrepareForConnection(string name)
        {
            ConnectionType guessConnectionType =
                foundHttpBaseUnits.Exists(x => x.Name == name)
                    ? ConnectionType.Ethernet
                    : ConnectionType.Bluetooth;
            PrepareForConnection(name, guessConnectionType, null, false);
        }

        private void UsbConnectionAvailable(UsbSdkConnection connection)
        {
            OnConnectionReady(connection);
        }

        private void OnConnectionReady(ISdkConnection connection, bool lastTimeManualConnect = false)
        {
            ConnectionReady?.Invoke(connection, lastTimeManualConnect);
        }

        /// <summary>
        /// The failure is logged even with no subscribers. dispatcher.Invoke is synchronous, so the
        /// caller blocks until the handlers have run on the dispatcher thread.
        /// </summary>
        private void OnConnectionFailed(string deviceName, Failure failure, 
            Exception e, ConnectionType connectionType)
        {
            log.Debug($"OnConnectionFailed: {e}");
            InstrumentFailureArgs args = new InstrumentFailureArgs(deviceName, failure, e, connectionType, null);
            if (ConnectionFailure == null)
                return;
            dispatcher.Invoke(ConnectionFailure, this, args);
        }

        /// <summary>
        /// Maps the concrete connection class; any other class yields None.
        /// </summary>
        internal static ConnectionType GetConnectionType(ISdkConnection connection)
        {
            if (connection is HttpSdkConnection)
                return ConnectionType.Ethernet;
            else if (connection is BtSdkConnection)
                return ConnectionType.Bluetooth;
            else if (connection is UsbSdkConnection)
                return ConnectionType.Usb;
            else
                return ConnectionType.None;
        }

        public event Action<ISdkConnection, bool> ConnectionReady;
        public event EventHandler CapabilityChanged;
        public event EventHandler BaseUnitsChanged;
        public event EventHandler<InstrumentFailureArgs> ConnectionFailure;
        public event Action SearchFinished;

        /// <summary>
        /// Bluetooth becoming available restarts the search on both transports. The notification is
        /// posted without waiting.
        /// </summary>
        private void BtConnectionManagerCapabilityChanged(bool on)
        {
            if (on)
                StartSearch();

            if (CapabilityChanged == null)
                return;
            dispatcher.BeginInvoke(CapabilityChanged, this, null);
        }

        /// <summary>
        /// Units missing from the latest HTTP report drop out, because the list is cleared rather
        /// than merged.
        /// </summary>
        private void HttpBaseUnitDiscoveryBaseUnitsDiscovered(object sender,
            ReadOnlyCollection<IDiscoveredBaseUnit> baseUnits)
        {
            foundHttpBaseUnits.Clear();
            foundHttpBaseUnits.AddRange(baseUnits);

            OnBaseUnitsChanged(this, null);
        }

        private void BtBaseUnitDiscoveryBaseUnitsDiscovered(object sender,
            ReadOnlyCollection<IDiscoveredBaseUnit> baseUnits)
        {
            foundBtBaseUnits.Clear();
            foundBtBaseUnits.AddRange(baseUnits);

            OnBaseUnitsChanged(this, null);
        }

        private void OnBaseUnitsChanged(object sender, EventArgs e)
		{
			if (BaseUnitsChanged == null)
				return;
			dispatcher.BeginInvoke(BaseUnitsChanged, sender, e);
		}

		internal void SearchBaseUnits()
		{
			StartSearch();
		}

		/// <summary>
		/// Shared by both discoveries. If Bluetooth finishes while HTTP is still searching, nothing
		/// is raised; when HTTP finishes, SearchFinished fires once. It runs on the discovery's
		/// calling thread, not the dispatcher.
		/// </summary>
		private void BaseUnitDiscoverySearchFinished(object sender, ReadOnlyCollection<IDiscoveredBaseUnit> baseUnits)
		{
			if (btBaseUnitDiscovery.IsSearching || httpBaseUnitDiscovery.IsSearching)
				return;

			SearchFinished?.Invoke();
		}

        /// <summary>
        /// Both discoveries start with the same limit; this is also the path for SearchBaseUnits
        /// and for Bluetooth being switched on.
        /// </summary>
        void StartSearch()
		{
			btBaseUnitDiscovery.StartSearch(maxSearchSeconds);
			httpBaseUnitDiscovery.StartSearch(maxSearchSeconds);
		}
	}
}
