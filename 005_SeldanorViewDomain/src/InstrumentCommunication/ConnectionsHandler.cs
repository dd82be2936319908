/*
 * Connects the application to two instrument families and keeps the lists of connected and
 * available instruments that callers read. X2 base units are found and opened through
 * BuConnectionHandler, whose ConnectionReady callback runs ConnectX2BaseUnit on a pool thread. R1
 * devices arrive from DeviceManager and join only once their controller reports it is initialized.
 * Both paths end in HandleConnectedInstrument, and a Disconnected state change runs the reverse in
 * HandleDisconnectedInstrument. Outgoing events go through the dispatcher so subscribers run on
 * the UI thread. Auto-connection is tried on base-unit list changes only until a connect request,
 * a ready connection or a finished search turns it off, and nothing here turns it back on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using NLog;
using R1Sdk.Device;
using Seldanor.View.Domain.InstrumentCommunication.R1;
using Seldanor.View.Domain.Utilities;
using X2Sdk.Exceptions;
using X2Sdk.Interfaces;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class ConnectionsHandler
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionsHandler"/> class.
        /// </summary>
        /// <param name="dispatcher">Dispatcher is needed since callbacks are done on some other thread, not the UI-thread.
        /// Used for invoking back on the UI-thread.</param>
        public ConnectionsHandler(IDomain selvoDorDomain, SettingsBase appSettings, Dispatcher dispatcher)
        {
            this.selvoDorDomain = selvoDorDomain;
            this.dispatcher = dispatcher;
            this.appSettings = appSettings;
            buConnectionHandler = new BuConnectionHandler(dispatcher);
            // The LastSelectedDeviceName setting must exist, because ToString on a missing value
            // throws. Its text is the name that BuConnectionHandlerBaseUnitsChanged looks for
            // among found base units.
            this.autoConnectionDeviceName = appSettings["LastSelectedDeviceName"].ToString();

            // A missing setting or false keeps X2 handling on. Only an explicit true skips these
            // subscriptions and InitHandler, while buConnectionHandler is still built and still
            // read by IsSearching and UpdateAvailableInstruments.
            object disableX2 = appSettings["DisableX2"];
            if (disableX2 == null || !(bool)disableX2)
            {
                buConnectionHandler.BaseUnitsChanged += BuConnectionHandlerBaseUnitsChanged;
                buConnectionHandler.CapabilityChanged += BuConnectionHandlerCapabilityChanged;
                buConnectionHandler.ConnectionReady += BuConnectionHandlerConnectionReady;
                buConnectionHandler.SearchFinished += BuConnectionHandlerSearchFinished;
                buConnectionHandler.ConnectionFailure += BuConnectionsHandlerConnectionFailure;
                // Every handler is attached before InitHandler, so any event raised from this
                // point already finds its handler.
                buConnectionHandler.InitHandler();
            }

            // R1 discovery starts whether or not X2 is disabled, and each added device is passed
            // to R1DeviceAdded.
            DeviceManager.Instance.DeviceAdded += R1DeviceAdded;
            DeviceManager.Instance.Start();
        }

        /// <summary>
        /// Forwards the failure on the thread that raised it, without going through the dispatcher,
        /// unlike RaiseConnectionFailure.
        /// </summary>
        private void BuConnectionsHandlerConnectionFailure(object sender, InstrumentFailureArgs e)
        {
            ConnectionFailure?.Invoke(sender, e);
        }

        /// <summary>
        /// Posts ConnectionFailure asynchronously to the UI thread. The delegate is copied to a
        /// local so the null check and the invocation use the same value.
        /// </summary>
        private void RaiseConnectionFailure(InstrumentFailureArgs failureArgs)
        {
            var handler = ConnectionFailure;
            if (handler != null)
            {
                dispatcher.BeginInvoke(handler, this, failureArgs);
            }
        }

        /// <summary>
        /// Try connect to instrument. Name or address must be specified
        /// </summary>
        /// <param name="lastTimeManualConnect">
        /// If true then failure won't be generated if failing to connect. For cases when it's uncertain
        /// if the we're trying to connect actually exists (like automatic connection on startup)
        /// </param>
        public void ConnectInstrument(string name, ConnectionType connectionType, string address = null, bool lastTimeManualConnect = false)
        {
            // Any explicit request ends auto-connection, including the request that
            // BuConnectionHandlerBaseUnitsChanged makes itself.
            autoConnectionEnabled = false;

            // check if we are connected to an instrument with a different connection type but same name as requested
            IInstrumentController oldInstrument;
            IInstrumentController newInstrument;
            // A name takes priority over an address for the lookup. For example, if name A is
            // connected over Usb and Bluetooth is requested, oldInstrument is the Usb entry and
            // newInstrument is null, so the Usb link is dropped and a Bluetooth connection is
            // prepared.
            if (name != null)
            {
                oldInstrument = ConnectedInstruments.FirstOrDefault(x =>
                        x.DisplayId == name && x.InstrumentStatus.ConnectionType != connectionType && x.InstrumentStatus.ConnectionType != ConnectionType.None);
                newInstrument = ConnectedInstruments.FirstOrDefault(x =>
                    x.DisplayId == name && x.InstrumentStatus.ConnectionType == connectionType);
            }
            else if (address != null)
            {
                // Only an address-based request is remembered. HandleConnectedInstrument uses it
                // to save the address for IP auto-connect once a matching connection arrives.
                lastConnectionRequestAddress = address;
                oldInstrument = ConnectedInstruments.FirstOrDefault(x =>
                        x.ConnectionAddress == address && x.InstrumentStatus.ConnectionType != connectionType && x.InstrumentStatus.ConnectionType != ConnectionType.None);
                newInstrument = ConnectedInstruments.FirstOrDefault(x =>
                    x.ConnectionAddress == address && x.InstrumentStatus.ConnectionType == connectionType);
            }
            else
            {
                throw new ArgumentException("name and address cannot both be null");
            }

            //check if instrument has activeSession. Move instrument away
            oldInstrument?.SessionController?.MoveAwayInstrument();
            oldInstrument?.DisconnectBu();

            if (newInstrument == null)
            {
                // This allows ConnectX2BaseUnit one retry per request. The retry calls
                // PrepareForConnection directly, so it does not re-arm this flag.
                retryConnectEnabled = true;
                // An Ethernet request by name alone borrows the address of a controller recorded
                // since the last search. If none matches, the address stays null.
                if (connectionType == ConnectionType.Ethernet && address == null)
                {
                    var knownInstrument = ethernetInstruments.FirstOrDefault(x => x.DisplayId == name);
                    address = knownInstrument?.ConnectionAddress;
                }

                buConnectionHandler.PrepareForConnection(name, connectionType, address, lastTimeManualConnect);
            }
            else
            {
                // If the instrument is already connected over the requested type, no new
                // connection is made and it is only assigned to the active session.
                selvoDorDomain.SessionsHandler.AssignInstrumentToActiveSession(name, newInstrument);
            }
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Ethernet controllers connected since the last SearchInstruments call. Disconnecting does
        /// not remove them, so they stay listed as available until the next search clears the list.
        /// </summary>
        private List<IInstrumentController> ethernetInstruments = new List<IInstrumentController>();
        /// <summary>
        /// Set by an address-based ConnectInstrument call and emptied when a connection that
        /// matches it is handled.
        /// </summary>
        private string lastConnectionRequestAddress;
        private bool retryConnectEnabled = true;
        private readonly string autoConnectionDeviceName;
        /// <summary>
        /// When true, the next assignment to AvailableInstruments raises the change event even if
        /// the list is equal.
        /// </summary>
        private bool isFirstInstrumentUpdateAfterSearch;
        private readonly IDomain selvoDorDomain;
        private List<AvailableInstrumentItem> availableInstruments = new List<AvailableInstrumentItem>();
        private readonly SettingsBase appSettings;
        private readonly BuConnectionHandler buConnectionHandler;
        private readonly Dispatcher dispatcher;
        /// <summary>
        /// Starts true and is only ever set to false in this class.
        /// </summary>
        private bool autoConnectionEnabled = true;

        //Events that propagates out to whoever uses this handler
        public event Action<IInstrumentController> InstrumentConnected;
        public event Action<IInstrumentController> InstrumentDisconnected;
        public event Action<InstrumentFailureArgs> InstrumentFailure;
        public event Action<List<AvailableInstrumentItem>> AvailableInstrumentsChanged;
        /// <summary>
        /// Only R1 controllers are wired to this event here.
        /// </summary>
        public event Action<IInstrumentController> TimeNeedsToBeSynchronized;

        /// <summary>
        /// Searching is ongoing when this event occurs.
        /// </summary>
        /// <remarks>
        /// <para>Is used when the user tries to manually connect to an instrument. If an instrument can't be found, 
        /// the searching process needs to be done before the error message ("Can't open device") can be shown.</para>
        /// </remarks>
        public event EventHandler<InstrumentFailureArgs> ConnectionFailure;

        /// <summary>
        /// End of search, which means that it's no longer on-going. This event occurs in that instance. 
        /// A search is triggered by call to SearchInstruments.
        /// </summary>
        public event Action SearchFinished;

        /// <summary>
        /// Raised synchronously on the UI thread just before an auto-connect request is issued.
        /// </summary>
        public event Action StartsAutoConnecting;

        /// <summary>
        /// Check oif auto connection is on going. 
        /// </summary>
        public bool IsSearching => buConnectionHandler.IsSearching;

        public bool IsConnected => ConnectedInstruments.Count>0;

        /// <summary>
        /// Gets a list of available instruments which can be manually connected.
        /// </summary>
        /// <value>
        /// The available instruments.
        /// </value>
        public List<AvailableInstrumentItem> AvailableInstruments
        {
            get { return availableInstruments; }
            set
            {
                // Equality is judged by ListComparer, so replacing the list with an equal one
                // raises nothing unless a search has just started.
                var changed = !ListComparer<AvailableInstrumentItem>.ListsEqual(availableInstruments, value);
                // The new list is stored even when it is unchanged.
                availableInstruments = value;
                if (changed || isFirstInstrumentUpdateAfterSearch)
                {
                    if (AvailableInstrumentsChanged != null)
                    {
                        // Handlers receive this new list instance later, on the UI thread.
                        dispatcher.BeginInvoke(AvailableInstrumentsChanged, value);
                    }
                    isFirstInstrumentUpdateAfterSearch = false;
                }
            }
        }

        /// <summary>
        /// Gets a list that contains all currently connected instruments.
        /// </summary>
        /// <value>
        /// The connected instruments.
        /// </value>
        public List<IInstrumentController> ConnectedInstruments { get; } = new List<IInstrumentController>();

        /// <summary>
        /// A shallow copy, so callers can iterate it while connections are added to or removed from
        /// the live list.
        /// </summary>
        public List<IInstrumentController> EveryInstrumentController => new List<IInstrumentController>(ConnectedInstruments);

        private void BuConnectionHandlerConnectionReady(ISdkConnection connection, bool lastTimeManualConnect)
        {
            autoConnectionEnabled = false;
            // Opening the connection moves to a pool thread, so the handler's callback returns at
            // once.
            Task.Run(() => ConnectX2BaseUnit(connection, lastTimeManualConnect));
        }

        private void ConnectX2BaseUnit(ISdkConnection connection, bool lastTimeManualConnect)
        {
            InstrumentFailureArgs failureArgs;
            X2Controller x2Controller;
            var connectionType = BuConnectionHandler.GetConnectionType(connection);
            // Early exit for an address that is already connected. The check is repeated on the UI
            // thread, together with the add, in NewX2ConnectionIsOk.
            if (ConnectedInstruments.Exists(x => x.ConnectionAddress == connection.Address))
            {
                log.Info("Connection aborted. A connection with the same address ({0}) is already open.", connection.Address);
                return;
            }

            try
            {
                x2Controller = new X2Controller(dispatcher, connection);
                // A state other than Connected, including a null status, becomes an exception so
                // that it takes the generic catch below with its retry.
                if (x2Controller.InstrumentStatus?.InstrumentState != InstrumentStates.Connected)
                {
                    throw new ApplicationException("Failed to open connection.");
                }
            }
            catch (ConnectionException ce) when (ce.Error == ConnectionError.AlreadyConnected)
            {
                // Only Bluetooth gets the specific already-connected failure, and other connection
                // types report the generic one.
                var failure = connectionType == ConnectionType.Bluetooth ? 
                    Failure.BluetoothErrorAlreadyConnected : Failure.ConnectionFailUnknownReason;
                failureArgs = new InstrumentFailureArgs(connection.Name, failure, ce, connectionType, connection.Address);
                RaiseConnectionFailure(failureArgs);
                return;
            }
            catch (ConnectionException ce) when (ce.Error == ConnectionError.InvalidIpAddress)
            {
                failureArgs = new InstrumentFailureArgs(connection.Name, Failure.EthernetNotCompatible, ce, connectionType, connection.Address);
                RaiseConnectionFailure(failureArgs);
                return;
            }
            catch (ConnectionException ce) when (ce.Error == ConnectionError.EthernetUnreachable)
            {
                // When lastTimeManualConnect is true, an unreachable address fails silently. The
                // auto-connect to the saved IP passes true.
                if (!lastTimeManualConnect)
                {
                    failureArgs = new InstrumentFailureArgs(connection.Name, Failure.EthernetUnreachable, ce, connectionType, connection.Address);
                    RaiseConnectionFailure(failureArgs);
                }
                return;
            }
            catch (FailureException fe) when (fe.Failure == Failure.BaseUnitNotCompatibleWithRsView)
            {
                failureArgs = new InstrumentFailureArgs(connection.Name, Failure.BaseUnitNotCompatibleWithRsView, fe, connectionType, connection.Address);
                RaiseConnectionFailure(failureArgs);
                return;
            }
            catch(Exception e)
            {
                // if we failed to connect, retry once.
                if (retryConnectEnabled && connectionType != ConnectionType.None)
                {
                    log.Info("Retrying connecting to {0}.", connection.Name);
                    retryConnectEnabled = false;
                    Thread.Sleep(1000);
                    buConnectionHandler.PrepareForConnection(connection.Name, connectionType, connection.Address);
                }
                else
                {

                    var failure = connectionType == ConnectionType.Bluetooth ? Failure.BluetoothErrorConnectionFailedUnknownReason : Failure.ConnectionFailUnknownReason;
                    failureArgs = new InstrumentFailureArgs(connection.Name, failure, e, connectionType, connection.Address);
                    RaiseConnectionFailure(failureArgs);
                }
                return;
            }
            // The duplicate check and the add run as one step on the UI thread, so two
            // connections cannot both pass the check.
            var newInstrumentOk = dispatcher.Invoke(() =>
            {
                if (!NewX2ConnectionIsOk(x2Controller))
                {
                    return false;
                }
                // The disconnect watcher is attached only after the controller has been accepted.
                x2Controller.InstrumentStatus.PropertyChanged += X2InstrumentStatusOnPropertyChanged; 
                HandleConnectedInstrument(x2Controller);
                return true;
            });
            if (!newInstrumentOk)
            {
                log.Info("Connection aborted. The connection is not OK.");
                // A rejected controller is disconnected, so its link does not stay open without
                // being tracked.
                x2Controller.DisconnectBu();
                return;
            }
        }

        private void BuConnectionHandlerSearchFinished()
        {
            autoConnectionEnabled = false;
            if (SearchFinished == null)
            {
                return;
            }
            // Invoke blocks this thread until the UI-thread handlers have run.
            dispatcher.Invoke(SearchFinished);
        }

        private bool NewX2ConnectionIsOk(X2Controller x2Controller)
        {
            // A controller with no address is rejected, and so is any controller whose display
            // name or address matches an already connected instrument.
            if (string.IsNullOrEmpty(x2Controller?.ConnectionAddress))
            {
                return false;
            }

            if (ConnectedInstruments.Exists(x => x.DisplayName == x2Controller.DisplayName
                                                 || x.ConnectionAddress == x2Controller.ConnectionAddress))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reacts only to an InstrumentState change to Disconnected, as the X2 handler below does.
        /// </summary>
        private void R1InstrumentStatusOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (propertyChangedEventArgs.PropertyName != "InstrumentState")
            {
                return;
            }

            var instrumentStatus = sender as InstrumentStatus;
            if (instrumentStatus != null && instrumentStatus.InstrumentState == InstrumentStates.Disconnected)
            {
                // when an instrument is removed, we should remove it from all our lists
                HandleDisconnectedInstrument(instrumentStatus);
            }
        }

        private void HandleConnectedInstrument(IInstrumentController controller)
        {
            // The instrument is added first so that UpdateAvailableInstruments lists it.
            ConnectedInstruments.Add(controller);
            UpdateAvailableInstruments();

            controller.InstrumentFailure += ControllerInstrumentFailure;
            // Entries are compared by reference, so the same controller is recorded once.
            if (controller.InstrumentStatus.ConnectionType == ConnectionType.Ethernet &&
                !ethernetInstruments.Exists(x => x == controller))
            {
                ethernetInstruments.Add(controller);
            }

            // The match is by substring, so a requested address found inside the controller's
            // longer address string counts as the manual connection.
            if (!string.IsNullOrEmpty(lastConnectionRequestAddress) &&
                controller.ConnectionAddress.Contains(lastConnectionRequestAddress))
            {
                // Save this address as the last time we successfully connected manually
                appSettings["LastManualConnectionIp"] = lastConnectionRequestAddress;
                appSettings["AutoConnectIp"] = true;
                lastConnectionRequestAddress = string.Empty;
            }
            else
            {
                // Clear the ip address of last successful connection if the connect(search) we did was done by another app
                appSettings["LastManualConnectionIp"] = null;
                appSettings["AutoConnectIp"] = false;
            }
            appSettings.Save();

            if (InstrumentConnected != null)
            {
                dispatcher.BeginInvoke(InstrumentConnected, controller);
            }
        }

        /// <summary>
        /// Forwards a controller's failure asynchronously to the UI thread, and does nothing when
        /// there are no subscribers.
        /// </summary>
        private void ControllerInstrumentFailure(object sender, InstrumentFailureArgs e)
        {
            if (InstrumentFailure == null)
            {
                return;
            }
            dispatcher.BeginInvoke(InstrumentFailure, e);
        }

        private void BuConnectionHandlerCapabilityChanged(object sender, EventArgs eventArgs)
        {
            if (AvailableInstrumentsChanged == null)
            {
                return;
            }
            // The current list is re-sent synchronously without any equality check.
            dispatcher.Invoke(AvailableInstrumentsChanged, AvailableInstruments);
        }

        private void BuConnectionHandlerBaseUnitsChanged(object sender, EventArgs eventArgs)
        {
            if (autoConnectionEnabled)
            {
                // Auto connect IP model
                if ((bool)appSettings["AutoConnectIp"])
                {
                    var ip = appSettings["LastManualConnectionIp"].ToString();
                    log.Info("Auto-connecting to {0}", ip);
                    // The flag is cleared before anything else, so a further list change cannot
                    // start a second auto-connect.
                    autoConnectionEnabled = false;

                    if (StartsAutoConnecting != null)
                    {
                        dispatcher.Invoke(StartsAutoConnecting);
                    }

                    // Passing true keeps an unreachable saved address from raising a failure.
                    ConnectInstrument(null, ConnectionType.Ethernet, ip, true);
                }
                else if (buConnectionHandler.FoundBaseUnits.Any(x => x.Name == autoConnectionDeviceName))
                {
                    log.Info("Auto-connecting {0}", autoConnectionDeviceName);
                    autoConnectionEnabled = false;

                    if (StartsAutoConnecting != null)
                    {
                        dispatcher.Invoke(StartsAutoConnecting);
                    }

                    // Auto-connect by name goes straight to PrepareForConnection, so
                    // retryConnectEnabled keeps whatever value it had.
                    buConnectionHandler.PrepareForConnection(autoConnectionDeviceName);
                }
            }
            // The available list is rebuilt on every base-unit change, whether or not auto-connect
            // ran.
            UpdateAvailableInstruments();
        }

        #region Time synch

        private void FromInstrumentControllerTimeNeedsToBeSynchronized(IInstrumentController instrumentController)
        {
            if (TimeNeedsToBeSynchronized == null)
            {
                return;
            }
            // The event is posted to the UI thread. It is read inside the lambda, so the
            // subscribers present at run time are the ones called.
            dispatcher.BeginInvoke(new Action(() => TimeNeedsToBeSynchronized.Invoke(instrumentController)), null);
        }

        #endregion Time synch

        #region R1 instrument handling

        /// <summary>
        /// Call back method for when a new device is detected with the bluetooth ble search
        /// </summary>
        private void R1DeviceAdded(IDevice device)
        {
            var r1Controller = new R1Controller(selvoDorDomain, dispatcher, appSettings, device);
            // Handlers are attached before StartInit so events raised during initialization are
            // seen. A device that never reports initialized never enters ConnectedInstruments.
            r1Controller.InstrumentStatus.PropertyChanged += R1InstrumentStatusOnPropertyChanged;
            r1Controller.TimeNeedsToBeSynchronized += FromInstrumentControllerTimeNeedsToBeSynchronized;
            r1Controller.InstrumentInitialized += MyR1ConnectionControllerOnInstrumentInitialized;
            r1Controller.StartInit();
        }

        private void MyR1ConnectionControllerOnInstrumentInitialized(IInstrumentController controller)
        {
            // The handler unsubscribes itself, so one controller is added at most once.
            controller.InstrumentInitialized -= MyR1ConnectionControllerOnInstrumentInitialized;
            HandleConnectedInstrument(controller);
        }

        #endregion R1 instrument handling

        private void HandleDisconnectedInstrument(InstrumentStatus instrumentStatus)
        {
            // The controller is found by reference to its status object, and a status that belongs
            // to no tracked instrument is ignored.
            var instrument = ConnectedInstruments.FirstOrDefault(instController => instController.InstrumentStatus == instrumentStatus);
            if (instrument == null)
            {
                return;
            }

            instrument.InstrumentFailure -= ControllerInstrumentFailure;
            // Both status handlers are removed whichever family the instrument belongs to, since
            // removing a handler that was never attached has no effect.
            instrument.InstrumentStatus.PropertyChanged -= X2InstrumentStatusOnPropertyChanged;
            instrument.InstrumentStatus.PropertyChanged -= R1InstrumentStatusOnPropertyChanged;
            if (instrument is R1Controller r1Controller)
            {
                r1Controller.TimeNeedsToBeSynchronized -= FromInstrumentControllerTimeNeedsToBeSynchronized;
            }

            // The base unit is forgotten and the controller removed before the list is rebuilt.
            // ethernetInstruments keeps its entry.
            buConnectionHandler.ForgetBaseUnit(instrument.DisplayId, instrumentStatus.ConnectionType);
            ConnectedInstruments.Remove(instrument);
            UpdateAvailableInstruments();
            if (InstrumentDisconnected != null)
            {
                dispatcher.BeginInvoke(InstrumentDisconnected, instrument);
            }
        }

        private void X2InstrumentStatusOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Every property change is logged, even the ones ignored below.
            log.Debug("X2InstrumentStatusOnPropertyChanged: {0}", propertyChangedEventArgs.PropertyName);
            var instrumentStatus = sender as InstrumentStatus;
            if (propertyChangedEventArgs.PropertyName != "InstrumentState")
            {
                return;
            }

            if (instrumentStatus != null && instrumentStatus.InstrumentState == InstrumentStates.Disconnected)
            {
                // when an instrument is removed, we should remove it from all our lists
                HandleDisconnectedInstrument(instrumentStatus);
            }
        }

        private void UpdateAvailableInstruments()
        {
            // Connected instruments come first, then found base units, then recorded Ethernet
            // controllers, and each source skips names already listed. For example, if A is
            // connected over Usb, a found unit A over Bluetooth is skipped because a Usb entry
            // hides it, and a found unit B over Bluetooth is added, giving [A Usb, B Bluetooth].
            var instruments = new List<AvailableInstrumentItem>();

            foreach (var instrument in ConnectedInstruments)
            {
                instruments.Add(new AvailableInstrumentItem
                {
                    Name = instrument.DisplayId,
                    ConnectionType = instrument.InstrumentStatus.ConnectionType,
                });
            }

            var foundBaseUnits = buConnectionHandler.FoundBaseUnits;
            foreach (var foundBaseUnit in foundBaseUnits)
            {
                if (
                    !instruments.Exists(
                        x => x.Name == foundBaseUnit.Name && (x.ConnectionType == foundBaseUnit.Type || x.ConnectionType == ConnectionType.Usb) ) )
                {
                    instruments.Add(
                        new AvailableInstrumentItem
                        {
                            Name = foundBaseUnit.Name,
                            ConnectionType = foundBaseUnit.Type,
                        });
                }
            }

            // Add ethernet instruments separately since they don't show up in BuConnectionHandler.FoundBaseUnits enumeration
            foreach (var controller in ethernetInstruments)
            {
                if (!instruments.Exists(x => x.Name == controller.DisplayId && 
                                             (x.ConnectionType == ConnectionType.Ethernet || x.ConnectionType == ConnectionType.Usb)) )
                {
                    instruments.Add(new AvailableInstrumentItem
                    {
                        Name = controller.DisplayId,
                        ConnectionType = ConnectionType.Ethernet,
                    });
                }
            }

            // The setter decides whether AvailableInstrumentsChanged is raised.
            AvailableInstruments = instruments;
        }

        public void SearchInstruments()
        {
            // The flag is set before the search, so the first list update afterwards is always
            // announced. Clearing ethernetInstruments drops Ethernet entries that are not
            // currently connected.
            isFirstInstrumentUpdateAfterSearch = true;
            ethernetInstruments.Clear();
            buConnectionHandler.SearchBaseUnits();
        }
    }
}
