/*
 * Represents one base unit reached over an ISdkConnection, keeping the list of attached sensors
 * current and turning files pushed by the device into .NET events. Pushed files arrive through
 * ConnectionFileReceived, which picks a handler from asyncFileMap by matching the file name
 * against each key as a regex. Sensor state files add, update or remove Sensor objects under
 * lockObject, while other pushed files are parsed by translators and raised as events. Requests
 * such as settings, sessions, actions and survey commands are synchronous reads and writes of
 * virtual files. Initialization runs when the connection opens, or immediately if it is already
 * open, and must succeed before Initialized is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using X2Sdk.Constants;
using X2Sdk.Interfaces;
using X2Sdk.Models;
using X2Sdk.Translators;

namespace X2Sdk.Devices
{
    public class BaseUnit : IDisposable
    {
        #region Fields

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Guards sensors; it is taken when sensors are added, removed or looked up in the state
        /// and settings handlers and when Sensors is read.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Maps a file name pattern to its handler. InitFileMap fills it once, before the
        /// connection events are subscribed.
        /// </summary>
        private readonly Dictionary<string, Action<string, byte[]>> asyncFileMap = new Dictionary<string, Action<string, byte[]>>();
        private readonly Collection<Sensor> sensors = new Collection<Sensor>();
        /// <summary>
        /// Read-only wrapper over sensors, created once in the constructor; it reflects later
        /// additions and removals rather than being a snapshot.
        /// </summary>
        private readonly ReadOnlyCollection<Sensor> sensorsReadOnly;
        private readonly MeasurementTranslator measurementTranslator = new MeasurementTranslator();
        private readonly LiveValueTranslator liveValueTranslator = new LiveValueTranslator();
        private readonly SensorSettingsTranslator settingsTranslator = new SensorSettingsTranslator();
        private readonly SensorStateTranslator stateTranslator = new SensorStateTranslator();
        private readonly MetaInfoTranslator metaInfoTranslator = new MetaInfoTranslator();
        private readonly SessionListTranslator sessionListTranslator = new SessionListTranslator();
        private readonly MeasurementSessionTranslator sessionTranslator = new MeasurementSessionTranslator();
        private readonly SurveyModeTranslator surveyModeTranslator = new SurveyModeTranslator();
        private readonly SurveyScaleTranslator surveyScaleTranslator = new SurveyScaleTranslator();
        private readonly SensorActionsTranslator sensorActionsTranslator = new SensorActionsTranslator();

        private ActionsAdapter actionsAdapter;

        /// <summary>
        /// Three states: null means not yet known, true means the base unit serves action files
        /// itself, and false means actions go through actionsAdapter. It is reset to null whenever
        /// a sensor connects or disconnects, so the next GetActions probes the device again.
        /// </summary>
        internal bool? BuSupportsActions;

        #endregion Fields

        public ISdkConnection Connection { get; }

        public Identity Identity { get; private set; }

        public Firmware Firmware { get; private set; }

        public ReadOnlyCollection<Sensor> Sensors
        {
            get
            {
                // The lock covers only returning the wrapper; enumerating it afterwards happens
                // outside the lock while the state handler may change the underlying collection.
                lock (lockObject)
                {
                    return sensorsReadOnly;
                }
            }
        }

        /// <summary>
        /// Gets/sets ProbeSettings
        /// </summary>
        public SensorSettings SensorSettings
        {
            get
            {
                // Nothing is cached: each get reads and parses the settings file from the device,
                // and each set serializes and writes it. Sensor.Settings is updated separately
                // from pushed settings files.
                return settingsTranslator.ReadBytes(Connection.ReadFile(VirtualFilesConstants.ProbeSettingsVirtualFileName));
            }
            set
            {
                Connection.WriteFile(VirtualFilesConstants.ProbeSettingsVirtualFileName, settingsTranslator.WriteBytes(value));
            }
        }

        #region Events

        public event Action<Measurement> MeasurementReceived;
        public event Action<LiveValue> LiveValueReceived;
        public event Action<Sensor> SensorConnected;
        public event Action<Sensor> SensorDisconnected;
        public event Action<Exception> BackgroundException;
        public event Action Initialized;
        public event Action<string, Collection<SensorAction>> SensorActionsReceived;

        #endregion Events

        #region Constructor

        public BaseUnit(ISdkConnection connection)
        {
            log.Debug("Creating BaseUnit.");

            actionsAdapter = new ActionsAdapter(this);
            actionsAdapter.SensorActionsReceived += ActionsAdapterOnSensorActionsReceived;

            // A null connection throws here, before any connection events are subscribed.
            Connection = connection ?? throw new ArgumentNullException("connection");
            sensorsReadOnly = new ReadOnlyCollection<Sensor>(sensors);

            // The map must be filled before FileReceived is subscribed; otherwise early files
            // would find no handler and be dropped.
            InitFileMap();

            Connection.FileReceived += ConnectionFileReceived;
            Connection.Opened += ConnectionOpened;
            Connection.Closed += ConnectionClosed;

            // An already open connection will not raise Opened again, so initialization runs here;
            // otherwise it waits for ConnectionOpened.
            if (Connection.IsOpen)
            {
                log.Debug("Connection is already open.");
                Initialize();
            }
        }

        private void ActionsAdapterOnSensorActionsReceived(string sensorKey, Collection<SensorAction> actions)
        {
            SensorActionsReceived?.Invoke(sensorKey, actions);
        }

        #endregion Constructor

        #region Public methods

        public void Disconnect()
        {
            // Logs the calling method's name, taken from the stack frame one level up.
            log.Debug("Disconnect - Called from {0}.", new System.Diagnostics.StackFrame(1).GetMethod().Name);

            // Handlers are detached before Close, so this instance does not react to its own
            // close.
            Connection.FileReceived -= ConnectionFileReceived;
            Connection.Opened -= ConnectionOpened;
            Connection.Closed -= ConnectionClosed;
            Connection.Close();
        }

        /// <summary>
        /// Each of the four survey methods returns false when the connection is closed, when there
        /// are no sensors or when no sensor has the survey key; otherwise it returns the
        /// SurveySensor's own result.
        /// </summary>
        internal bool StartRecordSurvey()
        {
            if (!Connection.IsOpen)
            {
                return false;
            }
            if (sensors.Count < 1)
            {
                return false;
            }
            // The as-cast yields null if the survey-keyed sensor is not a SurveySensor, and the
            // next check treats that like a missing sensor.
            var sensor = sensors.FirstOrDefault(x => x.Key == DeviceConstants.KeySurvey) as SurveySensor;
            if (sensor == null)
            {
                return false;
            }
            return sensor.StartRecording();
        }

        internal bool StopRecordSurvey()
        {
            if (!Connection.IsOpen)
            {
                return false;
            }
            if (sensors.Count < 1)
            {
                return false;
            }
            var sensor = sensors.FirstOrDefault(x => x.Key == DeviceConstants.KeySurvey) as SurveySensor;
            if (sensor == null)
            {
                return false;
            }
            return sensor.StopRecording();
        }

        internal bool ZeroAdjustSurvey()
        {
            if (!Connection.IsOpen)
            {
                return false;
            }
            if (sensors.Count < 1)
            {
                return false;
            }
            var sensor = sensors.FirstOrDefault(x => x.Key == DeviceConstants.KeySurvey) as SurveySensor;
            if (sensor == null)
            {
                return false;
            }
            return sensor.ZeroAdjustSurvey();
        }

        internal bool ZeroResetSurvey()
        {
            if (!Connection.IsOpen)
            {
                return false;
            }
            if (sensors.Count < 1)
            {
                return false;
            }
            var sensor = sensors.FirstOrDefault(x => x.Key == DeviceConstants.KeySurvey) as SurveySensor;
            if (sensor == null)
            {
                return false;
            }
            return sensor.ZeroResetSurvey();
        }

        /// <summary>
        /// Ask the BaseUnit to store the current measurement.
        /// </summary>
        public bool StoreMeasurement()
        {
            if (!Connection.IsOpen)
            {
                return false;
            }

            if (sensors.Count < 1)
            {
                return false;
            }

            // Requires at least one Continuous sensor in Ready status; for example, a single Ready
            // sensor of another type returns false without writing anything.
            if (!sensors.Any(x => x.Type == SensorType.Continuous && x.Status == SensorStatus.Ready))
            {
                return false;
            }

            try
            {
                // The empty write to the store file is the request itself and may wait up to 1500
                // ms; any failure is rethrown as an IOException carrying the original exception as
                // its inner exception.
                Connection.WriteFile(VirtualFilesConstants.StoreMeasurementFileName, new byte[0], waitTimeoutMs: 1500);
            }
            catch (Exception ex)
            {
                throw new IOException("StoreMeasurement failed", ex);
            }

            return true;
        }

        public SessionList ReadSessionList()
        {
            return sessionListTranslator.ReadBytes(Connection.ReadFile(VirtualFilesConstants.MeasurementSessionListVirtualFileName));
        }

        public MeasurementSession ReadSession(string sessionId)
        {
            // sessionId fills {0}, so "7" gives "/sessions/7/list.xml".
            var fileName = string.Format(VirtualFilesConstants.MeasurementSessionVirtualFileName, sessionId);
            return sessionTranslator.ReadBytes(Connection.ReadFile(fileName));
        }

        public Measurement ReadMeasurement(string sessionId, string measurementId)
        {
            string fileName = string.Format(VirtualFilesConstants.SessionMeasurementVirtualFileName, sessionId, measurementId);
            return measurementTranslator.ReadBytes(Connection.ReadFile(fileName));
        }

        public PanelLayout GetPanelLayout(string sensorKey)
        {
            // A new translator is made on each call rather than kept as a field like the others.
            var translator = new PanelLayoutTranslator();

            // This is the same file Sensor reads at construction, so the result is a fresh read
            // from the device, not Sensor.PanelLayout.
            var fileName = string.Format(VirtualFilesConstants.PanelLayoutAllVirtualFileName, sensorKey);
            return translator.ReadBytes(Connection.ReadFile(fileName));
        }

        public void MuteAsyncFiles(bool mute)
        {
            Connection.MuteAsyncFiles(mute);
        }

        /// <summary>
        /// Reads the base unit's own actions file unless an earlier probe set BuSupportsActions to
        /// false. A successful read sets it to true. Any exception, including a timeout after 2500
        /// ms or a parse failure, sets it to false and falls back to actionsAdapter. Once it is
        /// false, the device is not asked at all.
        /// </summary>
        public Collection<SensorAction> GetActions(string sensorKey)
        {
            try
            {
                if (!BuSupportsActions.HasValue || BuSupportsActions.Value == true)
                {
                    var bytes = Connection.ReadFile(string.Format(VirtualFilesConstants.ActionsVirtualFileName, sensorKey), waitTimeoutMs: 2500);
                    var actions = sensorActionsTranslator.ReadBytes(bytes);
                    this.BuSupportsActions = true;
                    return actions;
                }
            }
            catch (Exception)
            {
                this.BuSupportsActions = false;
                return actionsAdapter.GetActions(sensorKey);
            }
            return actionsAdapter.GetActions(sensorKey);
        }

        public void PerformAction(string sensorKey, string actionKey)
        {
            // Only a confirmed true writes the action file; both null and false go through
            // actionsAdapter, so calling PerformAction before any GetActions uses the adapter.
            if (this.BuSupportsActions == true)
            {
                Connection.WriteFile(string.Format(VirtualFilesConstants.ActionVirtualFileName, sensorKey, actionKey), new byte[0], waitTimeoutMs: 2500);
            }
            else
            {
                actionsAdapter.PerformAction(sensorKey, actionKey, Connection);
            }
        }

        #endregion Public methods

        #region Private/internal methods

        private void ReadMetaInfo()
        {
            // Both files go through the same translator, and only the first identity and the first
            // firmware entry are kept. An empty list throws, which Initialize turns into a
            // disconnect.
            Identity = this.metaInfoTranslator.ReadBytes(Connection.ReadFile(VirtualFilesConstants.IdentityFileName, waitTimeoutMs: 2500)).Identities[0];
            Firmware = this.metaInfoTranslator.ReadBytes(Connection.ReadFile(VirtualFilesConstants.FirmwareFileName, waitTimeoutMs: 2500)).Firmwares[0];
        }

        private void InitFileMap()
        {
            // ConnectionFileReceived uses these keys as regex patterns. The last entry is a real
            // pattern with a capture group; the others match their literal paths, where a dot
            // matches any character.
            asyncFileMap.Add(VirtualFilesConstants.ProbeStateVirtualFileName, OnSensorStateReceived);
            asyncFileMap.Add(VirtualFilesConstants.ProbeSettingsVirtualFileName, OnSensorSettingsReceived);
            asyncFileMap.Add(VirtualFilesConstants.MeasurementEventVirtualFileName, OnMeasurementReceived);
            asyncFileMap.Add(VirtualFilesConstants.LiveValueVirtualFileName, OnLiveValueReceived);
            asyncFileMap.Add(VirtualFilesConstants.SurveyModeFileName, this.OnSurveyModeReceived);
            asyncFileMap.Add(VirtualFilesConstants.SurveyScaleFileName, this.OnSurveyScaleReceived);
            asyncFileMap.Add(VirtualFilesConstants.ActionsVirtualFileNameRegex, this.OnActionsReceived);
        }

        private void OnSurveyModeReceived(string fileName, byte[] xmlData)
        {
            // Survey mode pushes are ignored until a survey sensor exists. The cast holds because
            // OnSensorStateReceived creates a SurveySensor for that key.
            var sensor = sensors.FirstOrDefault(s => s.Key == DeviceConstants.KeySurvey);
            if (sensor == null)
            {
                return;
            }

            try
            {
                var surveyMode = surveyModeTranslator.ReadBytes(xmlData);
                ((SurveySensor)sensor).SetSurveyModeFromBaseUnit(surveyMode);
            }
            catch (Exception ex)
            {
                // Parse failures here are logged and swallowed, so unlike most handlers they never
                // reach BackgroundException.
                log.Info("Error parsing surveymode: " + ex.Message);
            }
        }

        private void OnSurveyScaleReceived(string fileName, byte[] xmlData)
        {
            var sensor = sensors.FirstOrDefault(s => s.Key == DeviceConstants.KeySurvey);
            if (sensor == null)
            {
                return;
            }

            try
            {
                var surveyScale = surveyScaleTranslator.ReadBytes(xmlData);
                ((SurveySensor)sensor).SurveyScale = surveyScale;
            }
            catch (Exception ex)
            {
                // As with survey mode, scale parse failures are only logged and never reach
                // BackgroundException.
                log.Info("Error parsing surveyscale: " + ex.Message);
            }
        }

        private void OnSensorStateReceived(string fileName, byte[] xmlData)
        {
            var state = stateTranslator.ReadBytes(xmlData);
            // Keys ending in "Mas", other than "Mas" itself, are skipped, so no Sensor is created
            // or updated for them.
            if (IsMergedSensor(state.Key))
            {
                return;
            }
            log.Debug("{0} is now {1}.", state.Name, state.Status);
            var sensorUpdated = false;
            Sensor sensor;

            // Creating a new Sensor inside this lock reads its icon and panel layout from the
            // device, so the lock is held during those reads. Events are raised only after the
            // lock is released.
            lock (lockObject)
            {
                sensor = sensors.FirstOrDefault(s => s.Key == state.Key);

                // Three cases: a known sensor now disconnected is removed, a known sensor in any
                // other status is marked for update, and an unknown sensor that is not
                // disconnected is created. An unknown sensor reported as disconnected leaves the
                // list unchanged.
                if (state.Status == SensorStatus.Disconnected && sensor != null)
                {
                    log.Info("Disconnected {0}.", sensor);
                    sensors.Remove(sensor);
                }
                else if (sensor != null)
                {
                    sensorUpdated = true;
                }
                else if (state.Status != SensorStatus.Disconnected)
                {
                    log.Info("Connected {0}.", state.Name);
                    if (state.Key == DeviceConstants.KeySurvey)
                    {
                        sensor = new SurveySensor(Connection, state.Key, state.Name, state.Type, state.Status);
                    }
                    else
                    {
                        sensor = new Sensor(Connection, state.Key, state.Name, state.Type, state.Status);
                    }
                    sensors.Add(sensor);
                }
            }

            if (sensorUpdated)
            {
                // UpdateSensorState raises a Status change only when the status actually differs.
                sensor.UpdateSensorState(state);
            }
            else if (state.Status == SensorStatus.Disconnected)
            {
                // For an unknown sensor reported as Disconnected, sensor is null here, so the flag
                // is reset but no event is raised.
                this.BuSupportsActions = null;
                if (sensor != null)
                {
                    SensorDisconnected?.Invoke(sensor);
                }
            }
            else
            {
                this.BuSupportsActions = null;
                // Reached only when a new sensor has just been added.
                SensorConnected?.Invoke(sensor);
            }
        }

        private static bool IsMergedSensor(string key)
        {
            // For example, "RfMas" and "MamMas" return true, while "Mas", "Rf" and null return
            // false.
            return key != null && key != DeviceConstants.KeyMas && key.EndsWith(DeviceConstants.KeyMas);
        }

        private void OnSensorSettingsReceived(string fileName, byte[] xmlData)
        {
            log.Debug("OnSensorSettingsReceived");

            var settings = settingsTranslator.ReadBytes(xmlData);
            Sensor sensor;

            lock (lockObject)
            {
                // Settings for a sensor that is not in the list are dropped.
                sensor = sensors.FirstOrDefault(s => s.Key == settings.SensorKey);
            }

            if (sensor == null)
            {
                return;
            }

            // Called outside the lock; it raises PropertyChanged on the sensor.
            sensor.UpdateSensorSettings(settings);
            log.Debug("Settings changed for {0}.", sensor.Name);
        }

        private void OnMeasurementReceived(string fileName, byte[] xmlData)
        {
            // Parse exceptions propagate to ConnectionFileReceived and are reported through
            // BackgroundException.
            var measurement = measurementTranslator.ReadBytes(xmlData);
            MeasurementReceived?.Invoke(measurement);
        }

        private void OnLiveValueReceived(string fileName, byte[] xmlData)
        {
            var liveValue = liveValueTranslator.ReadBytes(xmlData);
            LiveValueReceived?.Invoke(liveValue);
        }

        private void OnActionsReceived(string fileName, byte[] xmlData)
        {
            var actions = sensorActionsTranslator.ReadBytes(xmlData);
            // For example, "/actions/Rf.xml" gives "Rf". Any pushed actions file also marks the
            // base unit as serving actions itself.
            var sensorKey = Regex.Match(fileName, VirtualFilesConstants.ActionsVirtualFileNameRegex).Groups[1].Value;
            this.BuSupportsActions = true;
            SensorActionsReceived?.Invoke(sensorKey, actions);
        }

        private void Initialize()
        {
            try
            {
                // Async pushes are muted while the meta info is read and the keep-alive values are
                // written, then unmuted.
                MuteAsyncFiles(true);

                ReadMetaInfo();

                const string keepAliveString = "<KeepAlive>{0}</KeepAlive>";
                var keepAliveFileName = "/keepalive.xml";
                // Two keep-alive writes go out in sequence, first with -1 and then with
                // int.MaxValue, each waiting up to 2500 ms.
                var keepAliveFileDataProject = Encoding.UTF8.GetBytes(string.Format(keepAliveString, -1));
                Connection.WriteFile(keepAliveFileName, keepAliveFileDataProject, waitTimeoutMs: 2500);
                var keepAliveFileData = Encoding.UTF8.GetBytes(string.Format(keepAliveString, int.MaxValue));
                Connection.WriteFile(keepAliveFileName, keepAliveFileData, waitTimeoutMs: 2500);

                MuteAsyncFiles(false);

                // Raised only after every step above has succeeded; any exception leads to
                // Disconnect instead, and no Initialized event is raised.
                Initialized?.Invoke();
            }
            catch (Exception)
            {
                Disconnect();
            }
        }

        private void ConnectionOpened(ISdkConnection connection)
        {
            // Events raised for a different connection are ignored.
            if (connection != Connection)
            {
                return;
            }

            Initialize();
        }

        private void ConnectionClosed(ISdkConnection connection)
        {
            if (connection != Connection)
            {
                return;
            }

            // After a close this instance stops listening, including to Opened, so reopening the
            // same connection does not run Initialize again.
            Connection.FileReceived -= ConnectionFileReceived;
            Connection.Opened -= ConnectionOpened;
            Connection.Closed -= ConnectionClosed;
        }

        private void ConnectionFileReceived(string fileName, byte[] fileData)
        {
            // Takes the first map entry whose key, used as a regex, matches the file name; files
            // with no match are ignored.
            var handler = asyncFileMap.FirstOrDefault(t => Regex.IsMatch(fileName, t.Key)).Value;

            if (handler == null)
            {
                return;
            }

            try
            {
                // Handler exceptions are caught and reported through BackgroundException, so they
                // do not propagate back into the connection's receive path.
                handler(fileName, fileData);
            }
            catch (Exception ex)
            {
                BackgroundException?.Invoke(ex);
            }
        }

        public void Dispose()
        {
            // Detaches the adapter event and closes the connection if it is open.
            actionsAdapter.SensorActionsReceived -= ActionsAdapterOnSensorActionsReceived;
            if (Connection.IsOpen)
            {
                Connection.Close();
            }
        }

        #endregion Private/internal methods
    }
}
