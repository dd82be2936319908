/*
 * Drives the instrument selector of one session: a button whose text and icon show the connection
 * state, and a drop-down of available instruments followed by fixed command entries (Disconnect, a
 * separator, Connect via IP, Search or Searching). Events from the connections handler, the
 * session controller and the current instrument controller feed in, and each rebuilds the list and
 * button through GetItems and UpdateInstrumentButton. Picking an entry goes from
 * SelectInstrumentCommand through HandleSelectedItem, then to TryExecuteCommand for command
 * entries or ConnectToInstrument for instruments. The fields instrumentName and connectionType
 * name the instrument this view follows, and connection events for any other name or type are
 * ignored. Dispose unsubscribes the instrument-moved, available-instruments, connected and
 * disconnected handlers.
 */
namespace Seldanor.View.GUI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using NLog;
    using Properties;
    using Seldanor.View.Domain;
    using Seldanor.View.Domain.InstrumentCommunication;
    using Seldanor.View.GUI.Converters;
    using Seldanor.View.GUI.Utilities;
    using Seldanor.View.GUI.Views.Common;
    using Seldanor.View.Language;

    /// <summary>
    /// View model: manage the selection of the connected instrument
    /// </summary>
    public class InstrumentsViewModel : ViewModelBase, IDisposable
    {
#region fields

        private readonly IDomain myDomain;
        /// <summary>
        /// True from ConnectToInstrument or an auto-connect start until a matching connected or
        /// failure event arrives, or until a controller already in the Connected state is assigned.
        /// While it is true, GetItems returns an empty list, so the button is disabled and shows
        /// the connecting text.
        /// </summary>
        private bool isConnecting;
        /// <summary>
        /// Arms an automatic reconnect that ConnectionsHandlerAvailableInstrumentsChanged carries
        /// out once the remembered instrument shows up again. A manual search, a BT or Network
        /// disconnect and the reconnect itself clear it.
        /// </summary>
        private bool shouldReconnect;
        /// <summary>
        /// Copy of MayReconnect from the last non-null controller assigned, read by
        /// ReconnectWithSearchIfNeeded.
        /// </summary>
        private bool lastInstrumentControllerMayReconnect;
        /// <summary>
        /// DisplayId of the followed instrument, compared with the name in every connect,
        /// disconnect and failure event. It becomes empty when the instrument moves away and null
        /// on Disconnect, so later events stop matching.
        /// </summary>
        private string instrumentName;

        /// <summary>
        /// Must match the event's connection type together with instrumentName. The same name over
        /// USB and over Bluetooth counts as two different instruments.
        /// </summary>
        private Seldanor.View.Domain.InstrumentCommunication.ConnectionType connectionType = ConnectionType.NotDefined;

        private readonly SessionViewModel sessionVm;
        private IInstrumentController instrumentController;
        private string myButtonText;

        private const string icoBUnit = @"../../resources/ico_baseunit.png";
        private const string icoR1 = @"../../resources/R1.png";
        /// <summary>
        /// The Bluetooth, USB and Ethernet paths also act as keys: an instrument item carries one
        /// of them as its right icon, and Icon2ConnectionType maps it back to a ConnectionType.
        /// They must stay distinct and constant, because switch case labels need constants.
        /// </summary>
        private const string icoBt = @"../../resources/BT.png";
        private const string icoUsb = @"../../resources/USB.png";
        private const string icoEth = @"../../resources/ethernet.png";
        private const string icoDisconnect = @"../../resources/ico_disconnect.png";

        private bool isEnabled = true;
        private bool isVisible = true;
        private List<BitmapImage> stateIcon;
        private readonly ConnectionsHandler connectionsHandler;
        private ObservableCollection<IconizedItem> listItems;

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
#endregion fields

        /// <summary>
        /// These tag objects are compared by reference in ItemCanExecute: special command items can
        /// always run, and disabled items such as the separator never can.
        /// </summary>
        private static readonly object specialItemIndicator = new object();
        private static readonly object disabledItemIndicator = new object();
        /// <summary>
        /// Compared with Equals on a string tag, so the Searching entry cannot be executed.
        /// </summary>
        private static readonly string searchingTextItemIndicator = "searching";
        private static readonly IconizedItem itemSeparator = new IconizedItem(string.Empty, "", "dummy", disabledItemIndicator);

        /// <summary>
        /// The command items are recognised in TryExecuteCommand by their Text, not by identity or
        /// tag, so a selected entry is a command exactly when its text equals one of these
        /// localized strings.
        /// </summary>
        private static readonly IconizedItem itemSearch = new IconizedItem("../../resources/blankspace.png", Strings.Bluetooth_Combobox_Search, "dummy", specialItemIndicator)
        {
            IconHoverEffect = true
        };

        /// <summary>
        /// Shown in place of the Search entry while the connections handler reports a search in
        /// progress.
        /// </summary>
        private static readonly IconizedItem itemSearching = new IconizedItem("../../resources/blankspace.png", Strings.Bluetooth_Combobox_Searching + "...", "dummy", searchingTextItemIndicator);

        private static readonly IconizedItem itemDisconnect = new IconizedItem("../../resources/ico_disconnect.png", Strings.Bluetooth_Combobox_Disconnect, "dummy", specialItemIndicator)
        {
            IconHoverEffect = true
        };

        private static readonly IconizedItem itemConnectToIp = new IconizedItem("../../resources/ethernet.png", Strings.InstrumentsViewModel_ConnectViaIP, "dummy", specialItemIndicator)
        {
            IconHoverEffect = true
        };

        #region PUBLIC

        /// <summary>
        /// Constructor.
        /// </summary>
        public InstrumentsViewModel(IDomain selvoDorDomain, SessionViewModel sessionViewModel, IInstrumentController instrumentController)
        {
            this.sessionVm = sessionViewModel;
            this.myDomain = selvoDorDomain;
            this.connectionsHandler = selvoDorDomain.ConnectionsHandler;

            // Every handler below filters on instrumentName and connectionType, except
            // AvailableInstrumentsChanged and SearchFinished, which refresh for any instrument.
            this.connectionsHandler.AvailableInstrumentsChanged += this.ConnectionsHandlerAvailableInstrumentsChanged;
            this.connectionsHandler.InstrumentConnected += this.ConnectionsHandlerInstrumentConnected;
            this.connectionsHandler.InstrumentDisconnected += this.ConnectionsHandlerInstrumentDisconnected;
            this.connectionsHandler.ConnectionFailure += this.ConnectionsHandlerConnectionFailure;
            this.connectionsHandler.SearchFinished += this.ConnectionsHandlerSearchFinished;
            this.connectionsHandler.StartsAutoConnecting += this.ConnectionsHandlerOnStartsAutoConnecting;
            this.sessionVm.SessionController.InstrumentMovedAway += this.SessionControllerOnInstrumentMovedAway;

            this.SelectInstrumentCommand = new RelayCommand(this.ExecuteItem, this.ItemCanExecute);

            this.ListItems = this.GetItems();
            // Assigning through the setter records the name, connection type and reconnect flag,
            // subscribes to InstrumentFailure, and rebuilds the list and button again.
            this.InstrumentController = instrumentController;
            this.UpdateInstrumentButton();
        }

        /// <summary>
        /// Only the button changes here; the list keeps its items until the next GetItems call,
        /// which then returns an empty list.
        /// </summary>
        private void ConnectionsHandlerOnStartsAutoConnecting()
        {
            this.isConnecting = true;
            this.UpdateInstrumentButton();
        }

        private void SessionControllerOnInstrumentMovedAway()
        {
            // With an empty name, later events for the old instrument no longer pass the name
            // checks, so this view stops reacting to it.
            this.instrumentName = string.Empty;
        }

        public ICommand SelectInstrumentCommand { get; set; }

        private bool IsSearching => this.connectionsHandler.IsSearching;

        /// <summary>
        /// Old state of the instrument was connected to another device and got disconnected then,
        /// so search for this device and possibly try to reconnect.
        /// </summary>
        public void ReconnectWithSearchIfNeeded()
        {
            // Runs only for a controller that was flagged MayReconnect and is not connected now.
            if (!this.lastInstrumentControllerMayReconnect)
            {
                return;
            }

            if (this.IsConnected)
            {
                return;
            }

            // This was connected to another instrument and got back.
            this.shouldReconnect = true;
            // Passing false keeps shouldReconnect set through the search, so the next
            // AvailableInstrumentsChanged that lists the remembered instrument connects to it.
            this.TryExecuteCommand(itemSearch.Text, false);
        }

        private void InstrumentControllerInstrumentFailure(object sender, InstrumentFailureArgs e)
        {
            // Failure events from any controller other than the current one are dropped, for
            // example from a controller that was replaced.
            if (sender != this.instrumentController)
            {
                return;
            }

            this.OnFailure(e);
        }

        private void ConnectionsHandlerConnectionFailure(object sender, InstrumentFailureArgs e)
        {
            this.OnFailure(e);
        }

        /// <summary>
        /// Shared by controller failures and connection-handler failures. When name and type match,
        /// it ends the connecting state and refreshes only the button; the list stays empty until
        /// something else calls GetItems.
        /// </summary>
        private void OnFailure(InstrumentFailureArgs e)
        {
            if (this.instrumentName != e.InstrumentName)
            {
                return;
            }

            if (this.connectionType != e.ConnectionType)
            {
                return;
            }

            this.isConnecting = false;
            this.UpdateInstrumentButton();
        }

        private void ConnectionsHandlerInstrumentConnected(IInstrumentController controller)
        {
            // Connections of other instruments belong to other views and are ignored.
            if (this.instrumentName != controller.DisplayId)
            {
                return;
            }

            if (this.connectionType != controller.InstrumentStatus.ConnectionType)
            {
                return;
            }

            this.isConnecting = false;
            this.UpdateInstrumentButton();
            this.ListItems = this.GetItems();
            this.OnPropertyChanged("IsConnected"); // the current controller IsConnected state depends on the availability of the current controller, and that is handled in the connectionsHandler
            // After a matching connection, the main window is asked to rescale, since the list
            // contents and button text change size.
            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            mainWindow.TrigMainWindowRescale();
        }

        private void ConnectionsHandlerInstrumentDisconnected(IInstrumentController controller)
        {
            log.Debug("Disconnected instrument {0} ({1}). This tab was for instrument {2} ({3})", controller.DisplayId, controller.InstrumentStatus.ConnectionType, this.instrumentName, this.connectionType);
            if (this.instrumentName != controller.DisplayId)
            {
                // If another instrument gets disconnected, do not handle that: the tab here is for another instrument
                return;
            }

            // The same name over another connection type is a different instrument for this view.
            if (this.connectionType != controller.InstrumentStatus.ConnectionType)
            {
                return;
            }

            this.UpdateInstrumentButton();
            this.ListItems = this.GetItems();
            this.OnPropertyChanged("IsConnected"); // the current controller IsConnected state depends on the availability of the current controller, and that is handled in the connectionsHandler
            // Both branches start the same non-manual search and differ only in logging. When
            // shouldReconnect is true, the search result drives the reconnect in
            // ConnectionsHandlerAvailableInstrumentsChanged; otherwise it only refreshes the list.
            this.shouldReconnect = controller.MayReconnect;
            if (this.shouldReconnect)
            {
                log.Info("Searching for {0} to see if it's available to reconnect.", this.instrumentName);
                this.TryExecuteCommand(itemSearch.Text, false);
            }
            else
            {
                log.Info("Executes search to update instrument list.");
                this.TryExecuteCommand(itemSearch.Text, false);
            }
        }

        private void ConnectionsHandlerSearchFinished()
        {
            // The list is rebuilt so that the Searching entry turns back into Search.
            this.ListItems = this.GetItems();
            this.UpdateInstrumentButton();
        }

        public IInstrumentController InstrumentController
        {
            set
            {
                // The failure handler is detached from the old controller before replacement, so
                // only the current controller can report failures here.
                if (this.instrumentController != null)
                {
                    this.instrumentController.InstrumentFailure -= this.InstrumentControllerInstrumentFailure;
                }

                this.instrumentController = value;
                // Assigning null leaves instrumentName and connectionType at their previous
                // values, so events for that instrument still match.
                if (this.instrumentController != null)
                {
                    this.instrumentName = this.instrumentController.DisplayId;
                    this.connectionType = this.InstrumentController.InstrumentStatus.ConnectionType;
                    this.lastInstrumentControllerMayReconnect = this.InstrumentController.MayReconnect;
                    this.instrumentController.InstrumentFailure += this.InstrumentControllerInstrumentFailure;
                }

                // A controller that is already connected ends any pending connecting state before
                // the button and list are rebuilt.
                if (this.instrumentController?.InstrumentStatus?.InstrumentState == Domain.InstrumentCommunication.InstrumentStates.Connected)
                {
                    this.isConnecting = false;
                }

                // Call these here to set the proper state in the GUI
                this.OnPropertyChanged("InstrumentController");
                this.UpdateInstrumentButton();
                this.ListItems = this.GetItems();
            }

            get
            {
                return this.instrumentController;
            }
        }


        /// <summary>
        /// Holds either a status text or the connected instrument's name; HandleSelectedItem
        /// compares a chosen item's text against it.
        /// </summary>
        public string ButtonText
        {
            set
            {
                this.myButtonText = value;
                this.OnPropertyChanged("ButtonText");
            }

            get
            {
                return this.myButtonText;
            }
        }

        /// <summary>
        /// gets and sets enabled state of instrument position's button
        /// </summary>
        public bool IsEnabled
        {
            set
            {
                this.isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }

            get
            {
                return this.isEnabled;
            }
        }

        /// <summary>
        /// gets and sets visible state of instrument position's button
        /// </summary>
        public bool IsVisible
        {
            set
            {
                this.isVisible = value;
                this.OnPropertyChanged("IsVisible");
            }

            get
            {
                return this.isVisible;
            }
        }

        /// <summary>
        /// Gets and sets the icon of instrument position's selected state
        /// </summary>
        public List<BitmapImage> StateIcon
        {
            set
            {
                this.stateIcon = value;
                this.OnPropertyChanged("StateIcon");
            }

            get
            {
                return this.stateIcon;
            }
        }

        /// <summary>
        /// Gets and sets Available Instruments
        /// </summary>
        public ObservableCollection<Views.Common.IconizedItem> ListItems
        {
            get
            {
                return this.listItems;
            }

            set
            {
                this.listItems = value;
                this.OnPropertyChanged("ListItems");
                this.OnPropertyChanged("HasDropDown");
            }
        }

        /// <summary>
        /// Gets whether the drop down has any items
        /// </summary>
        public bool HasDropDown => this.ListItems.Count > 0;

        /// <summary>
        /// Order of checks: no list, an empty item, or an item whose text matches the button (the
        /// instrument already shown) does nothing. Command texts are then handled by
        /// TryExecuteCommand. Anything else is treated as an instrument name and connected.
        /// Example: choosing "Search" returns inside TryExecuteCommand, while choosing a Bluetooth
        /// instrument already used by another session shows an error and stops.
        /// </summary>
        private void HandleSelectedItem(IconizedItem item)
        {
            if (this.listItems == null)
            {
                return;
            }

            if (IsNullOrEmpty(item))
            {
                return;
            }

            if (item.Text == this.ButtonText)
            {
                return; // Avoid unnecesary reconnections.
            }

            if (this.TryExecuteCommand(item.Text))
            {
                return;
            }
            else
            {
                // The connection type is recovered from the item's right icon path; an unknown
                // path gives NotDefined.
                var connType = Icon2ConnectionType(item.RightIcon);
                if (connType == ConnectionType.BT)
                {
                    if (!this.myDomain.SessionsHandler.IsOkToConnectWithBlueToothToSession(item.Text, this.sessionVm.SessionController))
                    {
                        DialogManager.ShowRsViewError(item.Text, FailureStrings.GetString(Failure.SessionAlreadyConnected), this.sessionVm);
                        return;
                    }
                }

                // The chosen name is saved as the last selected device before the connection
                // starts.
                Seldanor.View.GUI.Properties.Settings.Default.LastSelectedDeviceName = item.Text;
                Seldanor.View.GUI.Properties.Settings.Default.Save();
                this.ConnectToInstrument(item.Text, Icon2ConnectionType(item.RightIcon));
            }
        }

        private static bool IsNullOrEmpty(IconizedItem item)
        {
            return item == null || string.IsNullOrEmpty(item.Text);
        }

        public bool IsConnected
        {
            // handled elsewhere by listening to the events InstrumentConnected and InstrumentDisconnected events.
            get
            {
                // The value is read live from the controller, so the connected and disconnected
                // handlers raise its change notification by hand.
                return this.InstrumentController?.InstrumentStatus?.InstrumentState == InstrumentStates.Connected;
            }
        }
#endregion PUBLIC

#region PRIVATE methods

        /// <summary>
        /// Refresh the String list of instruments to display under the combo box
        /// </summary>
        /// <returns>List of string to display</returns>
        private ObservableCollection<IconizedItem> GetItems()
        {
            // While connecting, the list stays empty and the button is disabled. Otherwise it
            // holds the instruments, then the command entries. Example: connected, two instruments
            // available, no search running gives 2 instruments plus Disconnect, separator, Connect
            // via IP and Search, 6 entries in all.
            var options = new ObservableCollection<IconizedItem>();
            if (!this.isConnecting)
            {
                this.AddInstruments(ref options);
                this.AddCommandsItems(ref options);
            }

            // Setting IsEnabled here is a side effect that every caller of GetItems relies on.
            this.IsEnabled = options.Count > 0;
            return options;
        }

        private void AddInstruments(ref ObservableCollection<IconizedItem> options)
        {
            // ToList iterates a copy of the handler's current list rather than the live
            // collection.
            foreach (var availableInstrument in this.connectionsHandler.AvailableInstruments.ToList())
            {
                // The left icon shows the instrument type guessed from its name, and the right
                // icon encodes the connection type.
                var item = new IconizedItem(GetInstrumentIcon(availableInstrument.Name), availableInstrument.Name, ConnectionType2Icon(availableInstrument.ConnectionType));
                options.Add(item);
            }
        }

        private void AddCommandsItems(ref ObservableCollection<IconizedItem> options)
        {
            // Add the items that are always there, not related to the instruments in the system
            if (this.IsConnected)
            {
                // Disconnect is offered only while the current controller reports Connected.
                options.Add(itemDisconnect);
            }

            options.Add(itemSeparator);

            options.Add(itemConnectToIp);

            if (this.IsSearching)
            {
                options.Add(itemSearching);
            }
            else
            {
                options.Add(itemSearch);
            }
        }

        /// <summary>
        /// Any other connection type gets an empty path, which Icon2ConnectionType maps back to
        /// NotDefined.
        /// </summary>
        private static string ConnectionType2Icon(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.BT:
                    return icoBt;
                case ConnectionType.Network:
                    return icoEth;
                case ConnectionType.Usb:
                    return icoUsb;
                default:
                    return string.Empty;
            }
        }

        private static ConnectionType Icon2ConnectionType(string icon)
        {
            switch (icon)
            {
                case icoBt:
                    return ConnectionType.BT;
                case icoEth:
                    return ConnectionType.Network;
                case icoUsb:
                    return ConnectionType.Usb;
            }

            return ConnectionType.NotDefined;
        }

        private static string GetInstrumentIcon(string name)
        {
            // Names classified as R1 get the R1 icon; every other name, including unrecognised
            // ones, gets the base-unit icon.
            if (InstrumentTypeHandler.GetInstrumentTypeFromName(name) == InstrumentType.R1)
            {
                return icoR1;
            }

            return icoBUnit;
        }

        /// <summary>
        /// Command can execute function
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>true for commands other than the "special" ones </returns>
        private bool ItemCanExecute(object obj)
        {
            // Checks in order: a non-item argument can run; disabled and Searching entries cannot;
            // special commands can. Without a session controller, every instrument can be
            // selected. The instrument the session is already connected to, matching both name and
            // type, cannot. If the session has a defined instrument type, the type derived from
            // the item's name must equal it. Example: a session of type R1 rejects a name
            // classified as another type.
            var item = obj as IconizedItem;
            if (item == null)
            {
                return true;
            }
            if (item.Tag == disabledItemIndicator)
            {
                return false;
            }
            var stringItem = item.Tag as string;
            if (stringItem?.Equals(searchingTextItemIndicator) == true)
            {
                return false;
            }

            if (item.Tag == specialItemIndicator)
            {
                return true;
            }

            if (this.sessionVm.SessionController == null)
            {
                return true;
            }

            // If this is the connected instrument, it cannot be selectable.
            if (this.sessionVm.InstrumentController?.DisplayId == item.Text && this.sessionVm.InstrumentController?.InstrumentStatus?.ConnectionType == Icon2ConnectionType(item.RightIcon))
            {
                return false;
            }

            if (this.sessionVm.SessionController.InstrumentType == InstrumentType.Undefined)
            {
                // no name defined
                return true;
            }

            return InstrumentTypeHandler.GetInstrumentTypeFromName(item.Text) == this.sessionVm.SessionController.InstrumentType;
        }

        private void ExecuteItem(object obj)
        {
            var item = obj as IconizedItem;
            if (item == null)
            {
                return;
            }

            this.HandleSelectedItem(item);
        }

        /// <summary>
        /// The handler may be raised off the UI thread; in that case it re-posts itself to the
        /// dispatcher with the same list and returns.
        /// </summary>
        private void ConnectionsHandlerAvailableInstrumentsChanged(List<AvailableInstrumentItem> instruments)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new ConnectionsHandlerAvailableInstrumentsChangedDelegate(this.ConnectionsHandlerAvailableInstrumentsChanged), new object[] { instruments });
                return;
            }

            // The reconnect target comes from the session controller's InstrumentNameForReconnect,
            // matched together with this view's current connection type.
            var nameForReconnect = this.sessionVm.SessionController.InstrumentNameForReconnect;
            if (this.shouldReconnect && instruments.Count(x => x.Name == nameForReconnect && x.ConnectionType == this.connectionType) > 0)
            {
                log.Info("Reconnecting to {0}.", nameForReconnect);
                // The flag is cleared before connecting so that a later list update does not start
                // a second reconnect.
                this.shouldReconnect = false;
                this.ConnectToInstrument(nameForReconnect, this.connectionType);
            }

            this.ListItems = this.GetItems();

            // enables or disables instrument button
            this.UpdateInstrumentButton();
            // Any exception from the rescale is logged at debug level and swallowed, so the list
            // and button updates stay in place.
            try
            {
                MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
                mainWindow.TrigMainWindowRescale();
            }
            catch (Exception ex)
            {
                log.Debug(ex);
            }
        }

        private delegate void ConnectionsHandlerAvailableInstrumentsChangedDelegate(List<AvailableInstrumentItem> instruments);

        #endregion

        /// <summary>
        /// Returns true when option is the text of a command entry, after handling it; false tells
        /// HandleSelectedItem to treat the text as an instrument name. isManualExecute is true only
        /// for a user's choice; only then does a search cancel a pending automatic reconnect.
        /// </summary>
        private bool TryExecuteCommand(string option, bool isManualExecute = true)
        {
            if (option.Equals(itemSearch.Text))
            {
                try
                {
                    if (isManualExecute)
                    {
                        this.shouldReconnect = false;
                    }

                    // Exceptions from starting the search are swallowed; the button and list are
                    // refreshed either way.
                    this.connectionsHandler.SearchInstruments();
                }
                catch
                {
                }

                this.UpdateInstrumentButton();
                this.ListItems = this.GetItems();
                return true;
            }

            if (option.Equals(itemDisconnect.Text))
            {
                // The followed name and type are cleared first, so the disconnected event that
                // follows no longer matches this view and starts no reconnect search.
                this.instrumentName = null;
                this.connectionType = ConnectionType.NotDefined;

                if (!this.IsConnected)
                {
                    // No instrument active, nothing to disconnect
                    return true;
                }

                // Only Bluetooth and Network links are explicitly disconnected, the last
                // instrument is forgotten, and a new search is started. Every connected case then
                // invalidates the session's controller.
                if ((this.InstrumentController?.InstrumentStatus?.ConnectionType == ConnectionType.BT)
                    || (this.InstrumentController?.InstrumentStatus?.ConnectionType == ConnectionType.Network))
                {
                    this.shouldReconnect = false;
                    this.instrumentName = string.Empty;
                    this.sessionVm.SessionController.ForgetLastConnectedInstrument();
                    this.InstrumentController.DisconnectBu();
                    this.connectionsHandler.SearchInstruments();
                }

                this.sessionVm.SessionController.InvalidateInstrumentController();
                return true;
            }

            if (option.Equals(itemConnectToIp.Text))
            {
                // The dialog is pre-filled with the last entered address; a null result means it
                // was cancelled. The connection starts with no name, only the IP.
                string ip = DialogManager.ShowConnectToX2Dialog(Settings.Default["LastEnteredConnectionIp"] as string);
                if (ip != null)
                {
                    this.connectionsHandler.ConnectInstrument(null, ConnectionType.Network, ip);
                    Settings.Default["LastEnteredConnectionIp"] = ip;
                }

                return true;
            }

            return false;
        }

        private void ConnectToInstrument(string name, ConnectionType connType)
        {
            log.Info("ConnectToInstrument({0}, {1})", name, connType);

            // A repeated choice of the instrument that is already connected with the same name and
            // type does nothing.
            bool isSameInstrumentAlreadyConnected = this.instrumentController?.InstrumentStatus?.InstrumentState == InstrumentStates.Connected && name == this.instrumentController.DisplayId && connType == this.instrumentController.InstrumentStatus.ConnectionType;

            if (isSameInstrumentAlreadyConnected)
            {
                return;
            }

            // Recording name and type before connecting lets the matching connected or failure
            // event end the connecting state. The session view model does the actual connect.
            this.instrumentName = name;
            this.connectionType = connType;
            this.isConnecting = true;
            this.UpdateInstrumentButton();
            this.ListItems = this.GetItems();
            this.sessionVm.ConnectInstrument(name, connType);
        }

        private void UpdateInstrumentButton()
        {
            // UI properties may only change on the dispatcher thread, so a call from another
            // thread is re-posted and returns.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(this.UpdateInstrumentButton));
                return;
            }

            // Text priority: connecting, then no available instruments, then no controller name
            // ("connect instrument"), then the instrument name with its light icon.
            if (this.isConnecting)
            {
                this.ButtonText = Strings.Button_Connecting;
            }
            else
            {
                if (this.connectionsHandler.AvailableInstruments == null || this.connectionsHandler.AvailableInstruments.Count == 0)
                {
                    this.ButtonText = Strings.Button_NoInstruments;
                    this.StateIcon = null;
                }
                else
                {
                    if (this.InstrumentController?.InstrumentStatus?.Name == null)
                    {
                        this.ButtonText = Strings.Button_ConnectInstrument;
                        this.StateIcon = null;
                    }
                    else
                    {
                        this.ButtonText = this.InstrumentController?.InstrumentStatus?.Name;
                        this.StateIcon = new ImageList { ImageToBitmapImage(this.InstrumentController?.InstrumentStatus?.LightImageInstrumentIcon) };
                    }
                }
            }
        }

        private static BitmapImage ImageToBitmapImage(System.Drawing.Image image)
        {
            // The single-image value converter is reused directly to turn the System.Drawing image
            // into a WPF bitmap.
            var converter = new SingleImageToBitmapImageConverter();
            return converter.Convert(image, null, null, null) as BitmapImage;
        }

        public void Dispose()
        {
            // Unsubscribes the instrument-moved, available-instruments, connected and disconnected
            // handlers.
            this.sessionVm.SessionController.InstrumentMovedAway -= this.SessionControllerOnInstrumentMovedAway;
            this.connectionsHandler.AvailableInstrumentsChanged -= this.ConnectionsHandlerAvailableInstrumentsChanged;
            this.connectionsHandler.InstrumentConnected -= this.ConnectionsHandlerInstrumentConnected;
            this.connectionsHandler.InstrumentDisconnected -= this.ConnectionsHandlerInstrumentDisconnected;
        }
    }
}
