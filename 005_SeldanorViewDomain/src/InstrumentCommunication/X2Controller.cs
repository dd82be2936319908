/*
 * Drives one X2 base unit over an SDK connection. The constructor opens the connection and then
 * either initializes the unit or runs the close handling at once. Initialization covers the
 * interface generation check, meta files, icons and identity. Assigning SessionController
 * subscribes to the base unit's sensor, measurement, live-value and action events, which are
 * turned into domain measurements, live values, probe statuses and sensor actions for the session
 * controller and UI listeners. UI-bound work (ProbeStatus changes, property notifications, sensor
 * connect and disconnect, connection close) is marshalled onto the given Dispatcher. The
 * listenToMeasurements flag gates incoming data, and mayReconnect decides whether a close is
 * reported as a lost connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NLog;
using Seldanor.View.Domain.Properties;
using PanelLayout = Seldanor.View.Domain.Session.PanelLayout;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.Language;
using X2Sdk.Connections;
using X2Sdk.Devices;
using X2Sdk.Exceptions;
using X2Sdk.Interfaces;
using X2Sdk.Models;
using X2Sdk.Translators;
using System.Collections.Concurrent;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    /// <summary>
    /// Members used here but not declared in this class, such as ProbeStatus, BackgroundWorker,
    /// DoWork, DisplayId and UpdateParameterKeyNames, come from BaseInstrumentController.
    /// </summary>
    public sealed class X2Controller : BaseInstrumentController
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The status starts Disconnected with key "BaseUnit"; IsBaseUnit compares against that key
        /// to decide whether an icon belongs to the unit itself or to a sensor.
        /// </summary>
        public X2Controller(Dispatcher dispatcher, ISdkConnection connection) : base(new InstrumentStatus { InstrumentState = InstrumentStates.Disconnected, Key = "BaseUnit", ConnectionType = BuConnectionHandler.GetConnectionType(connection), Name = string.Empty })
        {
            // A null dispatcher throws here, before the connection is touched.
            myDispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));

            // Reconnecting is allowed unless the connection type resolves to None; later events
            // can still clear this flag.
            mayReconnect = InstrumentStatus.ConnectionType != ConnectionType.None;
            baseUnit = new BaseUnit(connection);
            log.Debug("WILL OPEN CONNECTION");
            // Open runs before Closed is subscribed, so a close that happens during Open is not
            // delivered to the handler; the IsOpen check below covers that case.
            connection.Open();
            log.Debug("HAS OPENED CONNECTION");
            connection.Closed += ConnectionClosed;
            connection.BackgroundException += ConnectionBackgroundException;

            if (connection.IsOpen)
            {
                // Errors from InitBaseUnit, including the generation mismatch, propagate out of
                // the constructor.
                InitBaseUnit();
            }
            else
            {
                // Called directly so the same cleanup, and the ConnectionLost report when
                // mayReconnect is set, run as for a later close.
                ConnectionClosed(connection);
            }
        }

        /// <summary>
        /// Runs for errors the connection raises in the background. It reports a failure and then
        /// closes the connection. For the other-PC USB error, mayReconnect is cleared first, so a
        /// later ConnectionClosed for this connection adds no ConnectionLost failure on top.
        /// </summary>
        private void ConnectionBackgroundException(ISdkConnection connection, Exception ex)
        {
            Failure failure;
            if (ex is ConnectionException connectionException && connectionException.Error == ConnectionError.BaseUnitConnectedOtherPcUsb)
            {
                mayReconnect = false; //With this base unit error, we do not want the auto reconect to work.
                failure = Failure.BaseUnitConnectedOtherPcUsb;
            }
            else
            {
                failure = Failure.BackgroundException;
            }

            NotifyInstrumentFailure(failure, ex);
            connection.Close();
        }

        /// <summary>
        /// Stops asynchronous file delivery and measurement and live-value handling while an import
        /// runs, drops any half-built measurement and sends a null live value to listeners.
        /// Requires SessionController to be set, and must be paired with ResetAfterImport.
        /// </summary>
        public override void PrepareForImport()
        {
            baseUnit.MuteAsyncFiles(true);
            baseUnit.MeasurementReceived -= BaseUnitOnMeasurementReceived;
            baseUnit.LiveValueReceived -= BaseUnitOnLiveValueReceived;
            mySessionController.RemoveLastIncompleteMeasurement();
            LiveValueReceived?.Invoke(null);
        }

        /// <summary>
        /// Each call adds the two handlers again, and C# events keep duplicates, so calls must pair
        /// one-to-one with PrepareForImport or measurements would be handled more than once.
        /// </summary>
        public override void ResetAfterImport()
        {
            baseUnit.MeasurementReceived += BaseUnitOnMeasurementReceived;
            baseUnit.LiveValueReceived += BaseUnitOnLiveValueReceived;
            // Handlers are restored even when the connection is closed; only the unmute needs an
            // open connection.
            if (!baseUnit.Connection.IsOpen)
            {
                return;
            }
            try
            {
                baseUnit.MuteAsyncFiles(false);
            }
            catch (Exception e)
            {
                // A failed unmute is only logged, and the import still counts as finished.
                log.Debug("Could not do baseUnit.MuteAsyncFiles(false): " + e.Message);
            }
        }

        /// <summary>
        /// Closes from any connection other than the unit's current one are ignored. Otherwise the
        /// call is re-run synchronously on the dispatcher thread, so the calling thread waits until
        /// cleanup is done.
        /// </summary>
        private void ConnectionClosed(ISdkConnection connection)
        {
            if (connection != baseUnit.Connection)
            {
                return;
            }
            if (!myDispatcher.CheckAccess())
            {
                myDispatcher.Invoke(new Action(() => ConnectionClosed(connection)));
                return;
            }
            // Stops measurement handling and unsubscribes all five base-unit handlers before
            // disconnecting, so nothing from the unit reaches this controller afterwards.
            listenToMeasurements = false;
            baseUnit.SensorConnected -= BaseUnitSensorConnected;
            baseUnit.SensorDisconnected -= BaseUnitSensorDisconnected;
            baseUnit.MeasurementReceived -= BaseUnitOnMeasurementReceived;
            baseUnit.LiveValueReceived -= BaseUnitOnLiveValueReceived;
            baseUnit.SensorActionsReceived -= BaseUnitOnSensorActionsReceived;
            baseUnit.Disconnect();

            // DisconnectBu and the other-PC USB error clear mayReconnect, so those closes are not
            // reported as ConnectionLost.
            if (mayReconnect)
            {
                NotifyInstrumentFailure(Failure.ConnectionLost, null);
            }
            InstrumentStatus.InstrumentState = InstrumentStates.Disconnected;
            ProbeStatus.Clear();
            // The session controller can still be null here, because the constructor may call this
            // before SessionController is assigned.
            mySessionController?.RemoveLastIncompleteMeasurement();
            NotifyPropertyChanged(nameof(ProbeStatus));
        }

        /// <summary>
        /// Returns true for equal generations, or for exactly one unequal pair: the unit at
        /// OldestCompatibleGeneration with the application at CurrentGeneration. The reverse pair,
        /// and any other mismatch, returns false.
        /// </summary>
        public static bool AreCompatiblePcInterfaceGenerations(int buGeneration, int rsViewGeneration)
        {
            if (buGeneration == rsViewGeneration)
            {
                return true;
            }

            if (buGeneration == X2Sdk.Constants.InterfaceGeneration.OldestCompatibleGeneration && rsViewGeneration == X2Sdk.Constants.InterfaceGeneration.CurrentGeneration)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Must succeed before the controller counts as Connected. A missing or incompatible
        /// generation sets Disconnected and throws before any file is read, and that path leaves
        /// the connection as it is.
        /// </summary>
        private void InitBaseUnit()
        {
            var buGeneration = baseUnit.Firmware.PcInterfaceGeneration;
            if (!buGeneration.HasValue || !AreCompatiblePcInterfaceGenerations(buGeneration.Value, X2Sdk.Constants.InterfaceGeneration.CurrentGeneration))
            {
                InstrumentStatus.InstrumentState = InstrumentStates.Disconnected;

                throw new FailureException("PC interface generations mismatch.", Failure.BaseUnitNotCompatibleWithRsView);
            }

            try
            {
                // Loaded first so that actions built later by AddOrUpdateAction can attach it to
                // the "Store" action.
                storeImage = GetStoreImage();
                // Only the first entry of apk.xml is used; an empty list throws here and is
                // handled like any other read failure below.
                var apk = new MetaInfoTranslator().ReadBytes(baseUnit.Connection.ReadFile("/meta/BaseUnit/apk.xml")).Apks[0];
                sensorInterfaceGeneration = apk.InterfaceGeneration;

                var icon = baseUnit.Connection.ReadFile(string.Format("/icons/{0}.png", "BaseUnit"), waitTimeoutMs: readFileTimeout);
                // The "BaseUnit" key routes this icon into InstrumentStatus rather than into a
                // probe or the session.
                AddIcon(icon, "BaseUnit");

                // Any meta file read failure aborts initialization through the catch below.
                InstrumentInfo = ReadZippedMetaFiles();

                InstrumentStatus.Name = baseUnit.Identity.Name;
                InstrumentStatus.InstrumentState = InstrumentStates.Connected;

                DisplayId = X2Constants.X2BaseUnitDisplayIdStart + " – " + baseUnit.Identity.SerialNumber;
                DisplayName = InstrumentStatus.Name + " – " + baseUnit.Identity.SerialNumber;

                // Raised once the state is Connected and the display strings are set, but before
                // listenToMeasurements is turned on.
                InstrumentInitialized?.Invoke(this);

                listenToMeasurements = true;
            }
            catch
            {
                baseUnit.Disconnect();
                throw;
            }
        }

        /// <summary>
        /// The BitmapImage is created on the dispatcher thread, so that WPF object belongs to the
        /// UI thread; calls from other threads are forwarded there and wait for the result.
        /// </summary>
        private BitmapImage GetStoreImage()
        {
            if (!myDispatcher.CheckAccess())
            {
                return myDispatcher.Invoke(new Func<BitmapImage>(GetStoreImage));
            }
            return new BitmapImage(new Uri("../../Resources/light_action_icon.png", UriKind.RelativeOrAbsolute));
        }

        public override event PropertyChangedEventHandler PropertyChanged;
        public override event EventHandler<InstrumentFailureArgs> InstrumentFailure;
        public override event Action<IInstrumentController> InstrumentInitialized;
        public override event Action<SurveyModeChangedArgs> SurveyModeChanged;
        public override event Action<DoseBarChangedArgs> DoseBarChanged;
        public override event Action<LiveValue> LiveValueReceived;
        public override event Action<string> LocalErrorOccurred;

        /// <summary>
        /// A read-once flag. Reading it while true returns true and clears it, so one cancel
        /// request stops exactly one retrieval loop. Reading it while false returns false.
        /// </summary>
        private bool CancelRetrieving
        {
            get
            {
                if (cancelRetrieving)
                {
                    cancelRetrieving = false;
                    return true;
                }
                return cancelRetrieving;
            }
            set { cancelRetrieving = value; }
        }

        /// <summary>
        /// Logs the exception message when there is one. The failure is tagged with the connection
        /// name, or DisplayId when that name is null.
        /// </summary>
        private void NotifyInstrumentFailure(Failure failure, Exception e)
        {
            if (e != null && string.IsNullOrEmpty(e.Message) == false)
            {
                RsVLogger.Log(e.Message);
            }
            var args = new InstrumentFailureArgs(baseUnit.Connection.Name ?? DisplayId, failure, e, InstrumentStatus.ConnectionType);
            InstrumentFailure?.Invoke(this, args);
        }

        public override InstrumentType InstrumentType => InstrumentType.X2;
        private readonly BaseUnit baseUnit;

        private BuFirmware lastFirmware;
        private Identity lastIdentity;

        private readonly Dispatcher myDispatcher;

        private bool mayReconnect;
        private bool listenToMeasurements;
        private int sensorInterfaceGeneration;
        private int lastProgressPercentage;
        private BitmapImage storeImage;

        private static readonly object iconLock = new object();

        /// <summary>
        /// Live values are dropped while listenToMeasurements is false. Otherwise the SDK value,
        /// unit and digits are wrapped in a MeasurementValue under the item key, with the remaining
        /// fields empty, and forwarded with the sensor key.
        /// </summary>
        private void BaseUnitOnLiveValueReceived(X2Sdk.Models.LiveValue sdkLiveValue)
        {
            if (!listenToMeasurements)
            {
                return;
            }
            var measurement = new MeasurementValue(string.Empty, sdkLiveValue.ItemKey, sdkLiveValue.Value.Unit, sdkLiveValue.Value.Value, (int?)sdkLiveValue.Value.Digits, new KeyValuePair<string, string>(string.Empty, string.Empty), null, false);
            var liveValue = new LiveValue(sdkLiveValue.SensorKey, sdkLiveValue.ItemKey, measurement);
            LiveValueReceived?.Invoke(liveValue);
            // Only the first value after a reset raises a change notification, because the setter
            // ignores writes that match the current value.
            LiveValueIsActive = true;
        }

        private bool liveValueIsActive = false;
        /// <summary>
        /// Set true by each live value and set false on sensor disconnect and when the session
        /// controller is replaced; a notification is raised only on an actual change.
        /// </summary>
        public bool LiveValueIsActive
        {
            get => liveValueIsActive;
            set
            {
                if (liveValueIsActive == value) { return; }
                liveValueIsActive = value;
                NotifyPropertyChanged(nameof(LiveValueIsActive));
            }
        }

        /// <summary>
        /// Makes sure the session has this sensor's icon and panel layout before the parsed
        /// measurement, with its parameter keys renamed, is added. Requires a session controller.
        /// </summary>
        private void BaseUnitOnMeasurementReceived(Measurement measurement)
        {
            if (!listenToMeasurements)
            {
                return;
            }
            UpdateIconAndPanelForMeasurement(measurement);
            var domainMeasurement = MeasurementParserSdk.ParseMeasurementFromBaseUnit(measurement);
            UpdateParameterKeyNames(domainMeasurement);
            mySessionController.AddMeasurement(domainMeasurement, true);
        }

        /// <summary>
        /// Fetches an icon or panel layout only when the session lacks one for the sensor key. An
        /// icon fetch failure is swallowed, but a panel layout failure propagates to the caller.
        /// </summary>
        private void UpdateIconAndPanelForMeasurement(Measurement measurement)
        {
            if (!mySessionController.Session.HasDetectorIcon(measurement.SensorKey))
            {
                GetAndAddIcon(measurement.SensorKey);
            }
            if (!mySessionController.Session.HasPanelLayout(measurement.SensorKey))
            {
                mySessionController.AddPanelLayout(MeasurementParserSdk.ParsePanelLayoutFromBaseUnit(baseUnit.GetPanelLayout(measurement.SensorKey)));
            }
        }

        /// <summary>
        /// Re-runs synchronously on the dispatcher thread, then removes the handlers added in
        /// BaseUnitSensorConnected.
        /// </summary>
        private void BaseUnitSensorDisconnected(Sensor sensor)
        {
            if (!myDispatcher.CheckAccess())
            {
                myDispatcher.Invoke(new Action(() => BaseUnitSensorDisconnected(sensor)));
                return;
            }

            LiveValueIsActive = false;

            sensor.PropertyChanged -= SensorPropertyChanged;

            if (sensor is SurveySensor surveySensor)
            {
                surveySensor.SurveyModeChanged -= SurveySensorOnSurveyModeChanged;
                surveySensor.SurveyScaleChanged -= SurveySensorOnSurveyScaleChanged;
            }

            var currentStatus = ProbeStatus[sensor.Key];
            // A sensor with no status entry stops here, so the probe list and pending measurement
            // are left untouched.
            if (currentStatus == null)
            {
                return;
            }

            ProbeStatus.Remove(currentStatus);
            NotifyPropertyChanged(nameof(ProbeStatus));
            // Once the last probe is gone, measurements and live values are ignored until a sensor
            // connects again.
            if (ProbeStatus.Count == 0)
            {
                listenToMeasurements = false;
            }
            mySessionController?.RemoveLastIncompleteMeasurement();
        }

        /// <summary>
        /// Also replayed for every already-present sensor when SessionController is assigned.
        /// Requires a session controller.
        /// </summary>
        private void BaseUnitSensorConnected(Sensor sensor)
        {
            log.Info("Sensor connected: {0}", sensor.Name);
            // Set before the dispatcher hop, so the flag changes on the calling thread at once;
            // the re-invoked call sets it again.
            listenToMeasurements = true;

            if (!myDispatcher.CheckAccess())
            {
                myDispatcher.Invoke(new Action(() => BaseUnitSensorConnected(sensor)));
                return;
            }

            var sensorKey = sensor.Key;
            var currentStatus = ProbeStatus[sensorKey];
            sensor.PropertyChanged += SensorPropertyChanged;

            if (sensor is SurveySensor surveySensor)
            {
                surveySensor.SurveyModeChanged += SurveySensorOnSurveyModeChanged;
                surveySensor.SurveyScaleChanged += SurveySensorOnSurveyScaleChanged;
            }

            // Settings are parsed only when the status entry is created; for an existing entry
            // only the status is refreshed, and later setting changes arrive through
            // SensorPropertyChanged.
            if (currentStatus == null)
            {
                currentStatus = new ProbeStatus();
                currentStatus.UpdateSettings(ParseBuSensorSettings(sensor.Settings));
                ProbeStatus.Add(currentStatus);
            }

            currentStatus.UpdateStatus(sensor);

            // Rebuilds the action list and then copies the matching actions onto every probe
            // before notifying.
            SetActionsForConnectedSensor(sensor, sensorKey);
            UpdateProbeStatusAtUpdatedActions();
            NotifyPropertyChanged(nameof(ProbeStatus));

            if (!mySessionController.Session.HasDetectorIcon(sensorKey))
            {
                GetAndAddIcon(sensorKey);
            }
            else
            {
                // The icon comes from the bytes already stored in the session; the unit is asked
                // only when the session has none.
                currentStatus.ProbeIcon = System.Drawing.Image.FromStream(new MemoryStream(mySessionController.Session.DetectorIcons[sensorKey].Icon));
            }
        }

        /// <summary>
        /// Clears the actions of every sensor, then fetches this sensor's actions on a pool thread
        /// and waits up to 3000 ms. If the fetch is still running, the method returns with the list
        /// empty and any later result is discarded. If the fetch fails within the wait, Wait
        /// rethrows the error wrapped in AggregateException.
        /// </summary>
        private void SetActionsForConnectedSensor(Sensor sensor, string sensorKey)
        {
            myActions.Clear();
            var actionsTask = Task.Factory.StartNew(() => baseUnit.GetActions(sensor.Key));
            actionsTask.Wait(3000);
            if (!actionsTask.IsCompleted)
            {
                return;
            }

            foreach (var action in actionsTask.Result)
            {
                AddOrUpdateAction(sensorKey, action);
            }
        }

        private void UpdateProbeStatusAtUpdatedActions()
        {
            foreach (var probe in ProbeStatus)
            {
                // Each probe gets a new collection filtered by its key; existing collections are
                // replaced, not edited.
                probe.Actions = new ObservableCollection<SensorAction>(myActions.Where(x => x.SensorKey == probe.Key));
            }
        }

        /// <summary>
        /// Raised asynchronously on the dispatcher with BeginInvoke, so the SDK thread does not
        /// wait for listeners. Nothing is queued when there are no subscribers.
        /// </summary>
        private void SurveySensorOnSurveyScaleChanged(SurveyScale surveyScale)
        {
            var doseBarInfo = new DoseBarInfo(surveyScale.Peak, surveyScale.Level, surveyScale.Saturated);
            if (DoseBarChanged != null)
            {
                myDispatcher.BeginInvoke(DoseBarChanged, new object[] { new DoseBarChangedArgs(doseBarInfo) });
            }
        }

        /// <summary>
        /// Starts as Manual and Idle. IsSurveyMeasureOngoing reads this cached value rather than
        /// asking the sensor.
        /// </summary>
        private SurveyMode latestSurveyMode = new SurveyMode(SurveyTrigMode.Manual, SurveyState.Idle);

        private void SurveySensorOnSurveyModeChanged(SurveySensor.SurveyModeChangedArgs surveyModeChangedArgs)
        {
            var changedArgs = SurveyModeMappers.MapSurveyModeChangedArgs(surveyModeChangedArgs);
            // Stored before raising, so IsSurveyMeasureOngoing reflects the change even when
            // nobody subscribes.
            latestSurveyMode = changedArgs.SurveyMode;
            if (SurveyModeChanged != null)
            {
                myDispatcher.BeginInvoke(SurveyModeChanged, new object[] { changedArgs });
            }
        }

        /// <summary>
        /// Read failures are swallowed. Because AddIcon is then never called, the session still
        /// lacks the icon, and UpdateIconAndPanelForMeasurement tries again on the next measurement
        /// for that sensor.
        /// </summary>
        private void GetAndAddIcon(string sensorKey)
        {
            try
            {
                var icon = baseUnit.Connection.ReadFile(string.Format("/icons/{0}.png", sensorKey), waitTimeoutMs: readFileTimeout);
                AddIcon(icon, sensorKey);
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Only Settings and Status changes are handled. Settings are re-parsed into every probe
        /// with the sensor's key without a notification, while a Status change refreshes the
        /// matching probe and notifies.
        /// </summary>
        private void SensorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is Sensor sensor))
            {
                return;
            }
            switch (e.PropertyName)
            {
                case nameof(Sensor.Settings):
                    foreach (var probeStatus in ProbeStatus)
                    {
                        if (probeStatus.Key.Equals(sensor.Key))
                        {
                            probeStatus.UpdateSettings(ParseBuSensorSettings(sensor));
                        }
                    }
                    break;
                case nameof(sensor.Status):
                    var currentStatus = ProbeStatus[sensor.Key];
                    if (currentStatus == null)
                    {
                        return;
                    }
                    currentStatus.UpdateStatus(sensor);
                    NotifyPropertyChanged(nameof(ProbeStatus));
                    break;
            }
        }

        /// <summary>
        /// Each file listed in X2Constants.MetaFilesForOnline is read with the file timeout and
        /// stored under its own path. ToArray is taken after the inner using block ends, so
        /// anything the archive writes on dispose is included. Any read failure propagates.
        /// </summary>
        private byte[] ReadZippedMetaFiles()
        {
            using (var memoryStream = new MemoryStream())
            {
                using (var zip = new Utilities.ZipArchive(memoryStream))
                {
                    foreach (var metaFile in X2Constants.MetaFilesForOnline)
                    {
                        var metaData = baseUnit.Connection.ReadFile(metaFile, waitTimeoutMs: readFileTimeout);
                        zip.AddFile(metaData, "application/xml", metaFile);
                    }
                }

                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// mayReconnect is cleared first, so the close that follows is not reported as
        /// ConnectionLost.
        /// </summary>
        public override void DisconnectBu()
        {
            mayReconnect = false;
            baseUnit.Disconnect();
        }

        public override ProbeSettings GetProbeSettings()
        {
            return ParseBuSensorSettings(baseUnit.SensorSettings);
        }

        private static ProbeSettings ParseBuSensorSettings(Sensor sensor)
        {
            return ParseBuSensorSettings(sensor.Settings);
        }

        /// <summary>
        /// Returns null for null settings. Each key becomes the first matching kind, checked in the
        /// order boolean, enum, range, and keys of none of these kinds are skipped.
        /// </summary>
        private static ProbeSettings ParseBuSensorSettings(X2Sdk.Models.SensorSettings settings)
        {
            if (settings == null)
            {
                return null;
            }

            var newProbeSettings = new ProbeSettings { ProbeKey = settings.SensorKey };

            foreach (var key in settings.Keys)
            {
                if (settings.HasBooleanSetting(key))
                {
                    newProbeSettings.Items.Add(new BooleanSetting
                    {
                        Key = key,
                        Name = settings.BooleanSetting(key).Name,
                        Value = settings.BooleanSetting(key).Value
                    });
                }
                else if (settings.HasEnumSetting(key))
                {
                    var enumSetting = settings.EnumSetting(key);
                    var newEnum = new EnumSetting
                    {
                        Key = key,
                        Name = enumSetting.Name
                    };
                    foreach (var entry in enumSetting.Entries)
                    {
                        newEnum.Entries.Add(new EnumSettingEntry
                        {
                            Key = entry.Key,
                            Name = entry.Name
                        });
                    }
                    // The enum value is stored as the key of the selected entry, which
                    // SetProbeSettings uses later to find that entry again.
                    newEnum.Value = enumSetting.Value.Key;
                    newProbeSettings.Items.Add(newEnum);
                }
                else if (settings.HasRangeSetting(key))
                {
                    newProbeSettings.Items.Add(new RangeSetting
                    {
                        Key = key,
                        Name = settings.RangeSetting(key).Name,
                        Max = (decimal)settings.RangeSetting(key).Max,
                        Min = (decimal)settings.RangeSetting(key).Min,
                        Step = (decimal)settings.RangeSetting(key).Step,
                        Unit = settings.RangeSetting(key).Unit,
                        Value = (decimal)settings.RangeSetting(key).Value
                    });
                }
            }
            return newProbeSettings;
        }

        /// <summary>
        /// A null argument is ignored. Every item is written into the SDK setting with the same
        /// key, and the whole settings object is assigned back in one step at the end. An unknown
        /// setting key or enum entry key makes First throw, and the assignment back to the unit is
        /// then skipped.
        /// </summary>
        public override void SetProbeSettings(ProbeSettings probeSettings)
        {
            if (probeSettings == null)
            {
                return;
            }

            var buSettings = baseUnit.SensorSettings;
            var booleanSettings = buSettings.BooleanSettings;
            var enumSettings = buSettings.EnumSettings;
            var rangeSettings = buSettings.RangeSettings;

            foreach (var keyAndName in probeSettings.Items)
            {
                switch (keyAndName)
                {
                    case BooleanSetting bs:
                        booleanSettings.First(x => x.Key == keyAndName.Key).Value = bs.Value;
                        break;
                    case EnumSetting _:
                        var searchedEnum = enumSettings.First(x => x.Key == keyAndName.Key);
                        // The entry is matched by key against the value that ParseBuSensorSettings
                        // stored.
                        searchedEnum.Value = searchedEnum.Entries.First(x => x.Key == (keyAndName as EnumSetting)?.Value);
                        break;
                    case RangeSetting rs:
                        // The decimal value goes back to the SDK's double.
                        rangeSettings.First(x => x.Key == keyAndName.Key).Value = (double)rs.Value;
                        break;
                }
            }
            baseUnit.SensorSettings = buSettings;
        }

        /// <summary>
        /// Any exception yields null, so callers must treat null as a read failure, distinct from
        /// an empty list.
        /// </summary>
        public override ReadOnlyCollection<KeyValuePair<string, DateTime>> GetSessionList()
        {
            ReadOnlyCollection<KeyValuePair<string, DateTime>> sessionList;
            try
            {
                sessionList = baseUnit.ReadSessionList();
            }
            catch (Exception)
            {
                return null;
            }
            return sessionList;
        }

        /// <summary>
        /// Returns null both when the SDK returns no session and for FileError.NotFound; every
        /// other exception propagates.
        /// </summary>
        public override Session.SimpleSession GetSession(string sessionId)
        {
            try
            {
                var session = baseUnit.ReadSession(sessionId);
                if (session == null)
                {
                    return null;
                }
                return SdkSession2SimpleSession(session);
            }
            catch (FileException e) when (e.Error == FileError.NotFound)
            {
                return null;
            }
        }

        /// <summary>
        /// Each measurement id is paired with the session id to form a MeasurementIdentifier.
        /// </summary>
        private static SimpleSession SdkSession2SimpleSession(MeasurementSession session)
        {
            var simpleSession = new SimpleSession { MeasurementIds = new List<MeasurementIdentifier>() };
            simpleSession.Id = session.Id;
            simpleSession.StartDate = session.StartDate;
            simpleSession.StopDate = session.StopDate;
            simpleSession.SensorKey = session.SensorKey;
            simpleSession.SensorName = session.SensorName;
            foreach (var measurementId in session.Measurements)
            {
                simpleSession.MeasurementIds.Add(new MeasurementIdentifier(session.Id, measurementId));
            }
            return simpleSession;
        }

        bool cancelRetrieving = false;
        /// <summary>
        /// Timeout in ms for icon and meta file reads; the other ReadFile calls here use the SDK
        /// default.
        /// </summary>
        private int readFileTimeout = 2500;
        /// <summary>
        /// Holds the actions of all sensors; a sensor key together with an action key identifies
        /// each entry.
        /// </summary>
        private List<SensorAction> myActions = new List<SensorAction>();

        /// <summary>
        /// Reports progress before each read, starting the count at 1. For 4 measurements the
        /// reports are 25, 50, 75 and 100. Failed reads increase corruptMeasurements and the loop
        /// moves on. Cancellation is checked only after a successful read, and that measurement is
        /// still kept. Kept measurements get icons and panel layouts, are parsed, and Template
        /// measurements are dropped.
        /// </summary>
        protected override List<IMeasurement> RetrieveAndConvertMeasurements(ref int corruptMeasurements, List<MeasurementIdentifier> selectedMeasurements, int totalMeasurements)
        {
            var measurements = new List<Tuple<string, string>>();
            foreach (var measurement in selectedMeasurements)
            {
                measurements.Add(new Tuple<string, string>(measurement.SessionId, measurement.MeasurementId));
            }
            var allSurveyMeasurements = new List<Measurement>();
            var measurementCount = 1;
            foreach (var ids in measurements)
            {
                try
                {
                    var progressPercentage = (double)measurementCount++ / totalMeasurements * 100;
                    BackgroundWorker.ReportProgress((int)Math.Round(progressPercentage));
                    var measurement = baseUnit.ReadMeasurement(ids.Item1, ids.Item2);
                    allSurveyMeasurements.Add(measurement);
                    if (CancelRetrieving)
                    {
                        break;
                    }
                }
                catch (Exception)
                {
                    corruptMeasurements++;
                }
            }

            foreach (var measurement in allSurveyMeasurements)
            {
                UpdateIconAndPanelForMeasurement(measurement);
            }

            return new List<IMeasurement>(allSurveyMeasurements.ConvertAll(MeasurementParserSdk.ParseMeasurementFromBaseUnit).Where(x => x.Type != Session.MeasurementType.Template).ToList());
        }

        protected override void CancelRetrieveMeasurements()
        {
            CancelRetrieving = true;
        }

        /// <summary>
        /// Runs through the base class DoWork. The whole file is read into memory in a loop that
        /// copes with partial reads and stops when Read returns 0. lastProgressPercentage is set to
        /// -1 so the first callback is always reported, even at 0%. After a 2 s pause the buffer is
        /// written to the unit's update path. Errors are wrapped in an IOException with a localized
        /// message, and the stream is disposed on every path.
        /// </summary>
        public override void UpdateFirmwareVersion(FileStream fileStream)
        {
            DoWork(() =>
            {
                try
                {
                    var fileBuffer = new byte[fileStream.Length];
                    var bytesToRead = (int)fileStream.Length;
                    var pos = 0;
                    lastProgressPercentage = -1;
                    while (bytesToRead > 0)
                    {
                        var n = fileStream.Read(fileBuffer, pos, bytesToRead);
                        if (n == 0)
                        {
                            break;
                        }
                        pos += n;
                        bytesToRead -= n;
                    }
                    Thread.Sleep(2000);
                    baseUnit.Connection.WriteFile("/file/mnt/sdcard/update.zip", fileBuffer, UpdateProgressCallback);
                }
                catch (Exception ex)
                {
                    fileStream.Dispose();
                    throw new IOException(Strings.X2Controller_UpdateFirmwareVersion_Failed_updating_base_unit, ex);
                }
                finally
                {
                    fileStream.Dispose();
                }
            });
        }

        /// <summary>
        /// Integer percentage of the transfer: 512 of 2048 gives 25. A callback that yields the
        /// same percentage as the last one is not reported again.
        /// </summary>
        private void UpdateProgressCallback(string fileName, int currentProgress, int maxProgress)
        {
            int totalProgress = (int)(100f * ((float)currentProgress / maxProgress));

            if (totalProgress == lastProgressPercentage)
            {
                return;
            }

            lastProgressPercentage = totalProgress;

            BackgroundWorker.ReportProgress(totalProgress);
        }

        /// <summary>
        /// Reads check.xml, decodes it as UTF-8 and deserializes it; read and parse errors
        /// propagate.
        /// </summary>
        public override UpdateCheck UpdatePossible()
        {
            var versionBytes = baseUnit.Connection.ReadFile("/update/check.xml");
            return UpdateCheck.Deserialize(Encoding.UTF8.GetString(versionBytes));
        }

        /// <summary>
        /// Builds a zip with two entries, the log text and the crash-log zip. Each read is tried
        /// even when the other fails. leaveOpen keeps the memory stream usable after the archive is
        /// disposed, which writes the zip directory. If either read failed, an IOException listing
        /// the failures is thrown and no bytes are returned.
        /// </summary>
        public override byte[] GetInstrumentLogsAsZip()
        {
            byte[] returnBytes;
            var failInfo = new List<string>();
            using (var ms = new MemoryStream())
            {
                using (var archive = new System.IO.Compression.ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    try
                    {
                        using (var stream = archive.CreateEntry("logcat.txt").Open())
                        using (var sw = new StreamWriter(stream))
                        {
                            sw.Write(Encoding.UTF8.GetString(baseUnit.Connection.ReadFile("/logs/logcat.txt")));
                        }
                    }
                    catch (Exception)
                    {
                        failInfo.Add("Failed reading logcat.");
                    }

                    try
                    {
                        using (var crashStream = archive.CreateEntry("crashlogs.zip").Open())
                        {
                            var bytes = baseUnit.Connection.ReadFile("/logs/logs.zip");
                            crashStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    catch (Exception)
                    {
                        failInfo.Add("Failed reading crash logs.");
                    }
                }

                if (failInfo.Any())
                {
                    throw new IOException(string.Join(", ", failInfo));
                }

                returnBytes = ms.ToArray();
            }

            return returnBytes;
        }

        public override void StoreMeasurement()
        {
            baseUnit.StoreMeasurement();
        }

        /// <summary>
        /// The action runs on a new background thread, so the caller is not blocked and the thread
        /// does not keep the process alive. Errors are written to the console; only a failed
        /// "Store" action is also reported to the UI, through LocalErrorOccurred on the dispatcher.
        /// </summary>
        public override void PerformAction(string sensorKey, string actionKey)
        {
            var thr = new Thread(() =>
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;

                try
                {
                    baseUnit.PerformAction(sensorKey, actionKey);
                }
                catch (Exception e)
                {
                    if (actionKey == "Store" && LocalErrorOccurred != null)
                    {
                        myDispatcher.BeginInvoke(LocalErrorOccurred, new object[] { Strings.ActionControl_ErrorMessage });
                    }
                    Console.WriteLine(e);
                }
            });
            thr.Start();
        }

        /// <summary>
        /// A null unit, a null sensor list or no sensors gives an empty list; otherwise there is
        /// one layout per sensor, in sensor order.
        /// </summary>
        public override List<PanelLayout> GetPanelLayouts()
        {
            var panels = new List<PanelLayout>();
            if (!(baseUnit?.Sensors?.Count > 0))
            {
                return panels;
            }
            foreach (var sensor in baseUnit.Sensors)
            {
                panels.Add(MeasurementParserSdk.ParsePanelLayoutFromBaseUnit(sensor.PanelLayout));
            }
            return panels;
        }

        public static void UpdateMeasurementToLatestFormat(IMeasurement measurement)
        {
            //Nothing to update here for now.
        }

        /// <summary>
        /// Disconnects only when the state is Connected; event subscriptions are left as they are.
        /// </summary>
        public sealed override void Dispose()
        {
            if (InstrumentStatus.InstrumentState == InstrumentStates.Connected)
            {
                baseUnit.Disconnect();
            }
        }

        /// <summary>
        /// Always raises PropertyChanged on the dispatcher thread; Invoke makes a calling worker
        /// thread wait until handlers finish.
        /// </summary>
        private void NotifyPropertyChanged(string name)
        {
            if (!myDispatcher.CheckAccess())
            {
                myDispatcher.Invoke(new Action(() => NotifyPropertyChanged(name)));
                return;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The lock is static, so icon updates are serialized across all X2Controller instances. A
        /// base-unit key sets the instrument icon and its light variant. Any other key updates
        /// matching probe icons and stores the bytes in the session unless an icon is already
        /// there, which requires a session controller.
        /// </summary>
        private void AddIcon(byte[] bytes, string deviceKey)
        {
            lock (iconLock)
            {
                if (IsBaseUnit(deviceKey))
                {
                    InstrumentStatus.InstrumentIcon = GetIcon(bytes);
                    InstrumentStatus.LightImageInstrumentIcon = Resources.ic_baseunit_light;
                }
                else
                {
                    SetSensorIcons(bytes, deviceKey);
                    if (!mySessionController.Session.HasDetectorIcon(deviceKey))
                    {
                        mySessionController.AddIcon(bytes, deviceKey);
                    }
                }
            }
        }

        private bool IsBaseUnit(string deviceKey)
        {
            if (deviceKey == null) { return false; }
            return deviceKey.Equals(InstrumentStatus.Key);
        }

        /// <summary>
        /// Falls back to a blank 24x24 bitmap for null or empty bytes, and also when decoding
        /// fails.
        /// </summary>
        private static System.Drawing.Image GetIcon(byte[] bytes)
        {
            System.Drawing.Image image = new System.Drawing.Bitmap(24, 24);

            if (bytes == null || bytes.Length == 0)
            {
                return image;
            }

            try
            {
                image = System.Drawing.Image.FromStream(new MemoryStream(bytes));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return image;
        }

        private void SetSensorIcons(byte[] bytes, string sensorKey)
        {
            foreach (var probeInfo in ProbeStatus)
            {
                if (probeInfo.Key.Equals(sensorKey))
                {
                    // With null bytes the icon comes from the session controller's indexer for
                    // this key instead of from decoding.
                    probeInfo.ProbeIcon = bytes != null ? GetIcon(bytes) : mySessionController[sensorKey];
                }
            }
        }

        private SessionController mySessionController;

        /// <summary>
        /// Replacing the controller first unsubscribes the base-unit handlers and clears the live
        /// flag, and drops the old controller's half-built measurement.
        /// </summary>
        public override ISessionController SessionController
        {
            get => mySessionController;
            set
            {
                if (mySessionController != null)
                {
                    baseUnit.SensorConnected -= BaseUnitSensorConnected;
                    baseUnit.SensorDisconnected -= BaseUnitSensorDisconnected;
                    baseUnit.MeasurementReceived -= BaseUnitOnMeasurementReceived;
                    baseUnit.LiveValueReceived -= BaseUnitOnLiveValueReceived;
                    LiveValueIsActive = false;
                }

                mySessionController?.RemoveLastIncompleteMeasurement();

                // Anything that is not a SessionController becomes null through the as cast and
                // leaves the controller unsubscribed.
                mySessionController = value as SessionController;

                if (mySessionController == null)
                {
                    return;
                }

                baseUnit.SensorConnected += BaseUnitSensorConnected;
                baseUnit.SensorDisconnected += BaseUnitSensorDisconnected;
                baseUnit.MeasurementReceived += BaseUnitOnMeasurementReceived;
                baseUnit.LiveValueReceived += BaseUnitOnLiveValueReceived;
                baseUnit.SensorActionsReceived += BaseUnitOnSensorActionsReceived;
                var sensors = baseUnit.Sensors;
                // Replays the connect handler for sensors already attached, so ProbeStatus and
                // actions also cover sensors that connected before this assignment.
                foreach (var sensor in sensors)
                {
                    BaseUnitSensorConnected(sensor);
                }
            }
        }

        /// <summary>
        /// Brings this sensor's actions in line with the received list. With current {A,B} and
        /// received {B,C}, A is removed, B is replaced and C is added. Actions of other sensors are
        /// untouched.
        /// </summary>
        private void BaseUnitOnSensorActionsReceived(string sensorKey, Collection<X2Sdk.Models.SensorAction> actions)
        {
            var sensorActions = myActions.Where(x => x.SensorKey == sensorKey).ToList();
            var actionsToBeRemoved = new List<SensorAction>();
            foreach (var currentSensorAction in sensorActions)
            {
                var newAction = actions.FirstOrDefault(x => x.Key == currentSensorAction.Key);
                if (newAction == null)
                {
                    actionsToBeRemoved.Add(currentSensorAction);
                }
            }

            foreach (var action in actionsToBeRemoved)
            {
                myActions.Remove(action);
            }

            foreach (var action in actions)
            {
                AddOrUpdateAction(sensorKey, action);
            }
            UpdateProbeStatusAtUpdatedActions();

            NotifyPropertyChanged(nameof(ProbeStatus));
        }

        /// <summary>
        /// Toggle actions keep their on/off names and state and get no image. Other actions get
        /// storeImage only when the key is "Store". A replaced action is removed and the new one
        /// appended, so it moves to the end of the list.
        /// </summary>
        private void AddOrUpdateAction(string sensorKey, X2Sdk.Models.SensorAction action)
        {
            SensorAction newAction;
            switch (action)
            {
                case X2Sdk.Models.ToggleSensorAction toggleSensorAction:
                    newAction = new ToggleSensorAction(sensorKey, toggleSensorAction.Key, toggleSensorAction.Name, null, toggleSensorAction.Available, toggleSensorAction.OnName, toggleSensorAction.OffName, toggleSensorAction.State);
                    break;

                default:
                    newAction = new SensorAction(sensorKey, action.Key, action.Name, action.Key == "Store" ? storeImage : null, action.Available);
                    break;
            }
            var existingAction = myActions.FirstOrDefault(x => x.Key == action.Key && x.SensorKey == sensorKey);
            if (existingAction != null)
            {
                myActions.Remove(existingAction);
            }
            myActions.Add(newAction);
        }

        public override int? SensorInterfaceGeneration => sensorInterfaceGeneration;
        /// <summary>
        /// Returns the same BuFirmware instance while the version code and name stay the same, and
        /// a new copy otherwise; null when the unit reports no firmware.
        /// </summary>
        public override BuFirmware InstrumentFirmware
        {
            get
            {
                var firmware = baseUnit.Firmware;
                if (firmware == null)
                {
                    return null;
                }
                if (lastFirmware != null && lastFirmware.VersionCode == firmware.VersionCode && lastFirmware.Name == firmware.Name)
                {
                    return lastFirmware;
                }
                lastFirmware = new BuFirmware(firmware.Name, firmware.VersionCode, firmware.VersionName, firmware.PcInterfaceGeneration);
                return lastFirmware;
            }
        }

        /// <summary>
        /// Cached the same way as firmware, keyed only on UniqueId; null when the unit reports no
        /// identity.
        /// </summary>
        public override Identity InstrumentIdentity
        {
            get
            {
                var x2Identity = baseUnit.Identity;
                if (x2Identity == null)
                {
                    return null;
                }
                if (lastIdentity != null && lastIdentity.UniqueId == x2Identity.UniqueId)
                {
                    return lastIdentity;
                }
                lastIdentity = new Identity(x2Identity.Name, x2Identity.ArticleNumber, x2Identity.SerialNumber, x2Identity.UniqueId);
                return lastIdentity;
            }
        }


        /// <summary>
        /// True when any probe is Continuous or has key "Volt"; otherwise it falls back to whether
        /// the first probe is the survey sensor.
        /// </summary>
        public override bool IsActionButtonVisible
        {
            get
            {
                foreach (var sensor in ProbeStatus)
                {
                    if (sensor.Type == InstrumentCommunication.ProbeStatus.ProbeType.Continuous || sensor.Key == "Volt")
                    {
                        return true;
                    }
                }
                return IsConnectedToSurvey;
            }

        }

        public override bool MayReconnect => mayReconnect;

        /// <summary>
        /// Only the first ProbeStatus entry is checked; an empty list gives false.
        /// </summary>
        public override bool IsConnectedToSurvey
        {
            get
            {
                if (ProbeStatus.Count < 1)
                {
                    return false;
                }
                return ProbeStatus[0].Key == "Survey";
            }
        }

        public override bool IsSurveyMeasureOngoing => latestSurveyMode.State == SurveyState.Measuring;

        /// <summary>
        /// Read live from the SDK's "Survey" sensor, unlike IsSurveyMeasureOngoing, and null when
        /// there is no such sensor or it has no mode.
        /// </summary>
        public override SurveyMode CurrentSurveyMode
        {
            get
            {
                var surveySensor = baseUnit.Sensors.FirstOrDefault(x => x.Key == "Survey") as SurveySensor;
                var surveyModeFromSdk = surveySensor?.SurveyMode;
                if (surveyModeFromSdk == null)
                {
                    return null;
                }
                return SurveyModeMappers.MapSurveyMode(surveyModeFromSdk);
            }
        }

        public override string ConnectionAddress => baseUnit.Connection.Address;

        public override bool CanUpdateFirmware => true;

        /// <summary>
        /// Firmware updates are allowed only over a USB connection, even though CanUpdateFirmware
        /// is always true.
        /// </summary>
        public override bool AllowFirmwareUpdate => baseUnit.Connection is UsbSdkConnection;

        public bool IsConnectedViaBluetooth => baseUnit.Connection is BtSdkConnection;
    }
}
