/*
 * Adapts one R1 device from the R1 SDK to the application's instrument-controller contract,
 * turning device events into session measurements, dose-bar updates, survey-mode notices and probe
 * status. Once a session controller is assigned, live measurements are parsed on worker tasks
 * under a lock and added to the session, and their samples are gathered into an R1Waveform. Each
 * Standard-type measurement closes that waveform and parks it in pendingWaveforms until it reports
 * ready or is older than five minutes; that dictionary also drives
 * RemainingWaitTimeForOngoingData. History sessions, settings, logs, clock and field calibration
 * go straight to the device, and UI-facing events are marshalled through the dispatcher.
 */
using Seldanor.View.Domain.Properties;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.Language;
using R1Sdk.Communication.Files;
using R1Sdk.Device;
using R1Sdk.Exceptions;
using R1Sdk.Models;
using R1Sdk.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using NLog;

namespace Seldanor.View.Domain.InstrumentCommunication.R1
{
    public class R1Controller : BaseInstrumentController, IDisposable
    {
        /// <summary>
        /// Returns a constant false; removal is handled through InternalDeviceRemoved and the
        /// DeviceRemoved event instead.
        /// </summary>
        public override bool MayReconnect => false;

        /// <summary>
        /// A single instance fixed at Auto/Measuring; CurrentSurveyMode and the survey-mode notice
        /// in MyDeviceBarReportReceived both hand out this same object.
        /// </summary>
        private readonly SurveyMode myCurrentSurveyMode = new SurveyMode(SurveyTrigMode.Auto, SurveyState.Measuring);

        public override event Action<string> LocalErrorOccurred;
        public override event Action<IInstrumentController> InstrumentInitialized;
        public event Action<R1Controller, IDevice> DeviceRemoved;
        public override event Action<SurveyModeChangedArgs> SurveyModeChanged;
        public override event Action<DoseBarChangedArgs> DoseBarChanged;

        public override event Action<IInstrumentController> TimeNeedsToBeSynchronized;

        public override event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public override int RemainingWaitTimeForOngoingData
        {
            get
            {
                // The lock on pendingWaveforms matches the one used by the worker tasks that add
                // entries and by the ready handler that removes them.
                lock (pendingWaveforms)
                {
                    // Only the first waveform with seconds left is looked at; if that one has no
                    // MeasurementFetching, the result is 0 even when a later entry still has time
                    // left.
                    var ongoingWaveform = pendingWaveforms.Keys.FirstOrDefault(x => x.RemainingFetchSeconds > 0);
                    // We don't want to show loading for R1's that is not loading data
                    if (ongoingWaveform?.MeasurementFetching != null)
                        return ongoingWaveform.RemainingFetchSeconds;
                    return 0; 
                }
            }
        }

        /// <summary>
        /// Both factors stay at 1 until UpdateCurrentCf reads a value from a measurement on a
        /// device that supports field calibration.
        /// </summary>
        public float CurrentGmCf { get; private set; } = 1f;
        public float CurrentSsCf { get; private set; } = 1f;

        private Session.ISessionController mySessionController;
        private readonly System.Windows.Threading.Dispatcher myDispatcher;

        private IDevice myDevice;

        private BuFirmware myInstrumentFirmware;

        /// <summary>
        /// Set by the first bar report after a session controller is attached, so SurveyModeChanged
        /// is raised at most once per assignment; the SessionController setter clears it.
        /// </summary>
        private bool mySurveyModeChangeSent;

        /// <summary>
        /// Serialises the worker tasks that MyDeviceOnMeasurementReceived starts, so
        /// ongoingWaveform and the session see one measurement at a time.
        /// </summary>
        private readonly object onMeasurementReceivedLock = new object();

        /// <summary>
        /// These stay 0 when the matching app setting is missing, and are passed unchanged to each
        /// new R1Waveform.
        /// </summary>
        private readonly int initialDelayForFetchingWaveformPartInMs;
        private readonly int delayBetweenFetchingWaveformPartsInMs;

        /// <summary>
        /// We need to store an ongoing waveform if the dose rate is fluctuating between over range and within range.
        /// When the next command to fetch waveform data is fetched in a new waveform, we need a way of aggregating those into one waveform.
        /// </summary>
        private R1Waveform ongoingWaveform;   

        /// <summary>
        /// Null until InitR1Unit reads it from the device, so IsSupportingFieldCalibration is false
        /// before initialisation and stays false if that read fails.
        /// </summary>
        private ProductionInfo productionInfo;
        private bool cancelRetrieving;
        /// <summary>
        /// A one-shot flag: reading it when set returns true and clears it at the same moment. One
        /// cancel request therefore stops exactly one retrieval loop, and a second read returns
        /// false.
        /// </summary>
        private bool CancelRetrieving
        {
            get
            {
                if (cancelRetrieving)
                {
                    cancelRetrieving = false;
                    // After the reset cancelRetrieving is false, so this returns true.
                    return !cancelRetrieving;
                }

                return cancelRetrieving;
            }

            set => cancelRetrieving = value;
        }

        public override InstrumentType InstrumentType => InstrumentType.R1;
        public override bool IsActionButtonVisible => true;
        public override bool IsSurveyMeasureOngoing => true;
        public override SurveyMode CurrentSurveyMode => myCurrentSurveyMode;
        public override bool IsConnectedToSurvey => true;
        /// <summary>
        /// Requires production info from InitR1Unit, which reports whether the device supports
        /// calibration factors.
        /// </summary>
        public override bool IsSupportingFieldCalibration => productionInfo?.CfIsAvailable ?? false;
        public override Session.ISessionController SessionController
        {
            get => mySessionController;
            set
            {
                // The old handlers are removed only when a previous controller existed. The dose
                // bar is zeroed and the survey notice is re-armed so the next controller gets a
                // fresh first notice.
                if (mySessionController != null && myDevice != null)
                {
                    myDevice.MeasurementReceived -= MyDeviceOnMeasurementReceived;
                    myDevice.BarReportReceived -= MyDeviceBarReportReceived;
                    myDevice.PropertyChanged -= MyDevicePropertyChanged;
                    SendDoseBarInfo(new DoseBarInfo(0, 0, false));
                    mySurveyModeChangeSent = false;
                }

                // Any incomplete live measurement is dropped from the controller being replaced
                // before the new one is stored.
                mySessionController?.RemoveLastIncompleteMeasurement();
                mySessionController = value;

                if (mySessionController == null)
                    return;

                // From here on myDevice must be non-null; assigning a controller subscribes the
                // handlers, starts measuring and builds the probe status.
                myDevice.MeasurementReceived += MyDeviceOnMeasurementReceived;
                myDevice.BarReportReceived += MyDeviceBarReportReceived;
                myDevice.PropertyChanged += MyDevicePropertyChanged;
                myDevice.StartMeasuring();
                ConnectedR1Sensor(myDevice);
            }
        }

        /// <summary>
        /// Keys are finished waveforms still fetching data from the device, and values are the
        /// times they were registered. The dictionary is also its own lock.
        /// </summary>
        private Dictionary<R1Waveform,  DateTime> pendingWaveforms = new Dictionary<R1Waveform, DateTime>();

        public R1Controller(IDomain selvoDorDomain, System.Windows.Threading.Dispatcher dispatcher, SettingsBase appSettings, IDevice device)
            : base(new InstrumentStatus { InstrumentState = InstrumentStates.Disconnected, Key = "R1", ConnectionType = ConnectionType.None, Name = string.Empty })
        {
            // Subscribed for every device removal; InternalDeviceRemoved filters for this
            // controller's device and unsubscribes when it fires.
            DeviceManager.Instance.DeviceRemoved += InternalDeviceRemoved;
            mySessionController = selvoDorDomain.SessionController;
            myDispatcher = dispatcher;

            // The stored value is unboxed straight to int; a null entry leaves the field at 0.
            var value = appSettings["InitialDelayForFetchingWaveformPartInMs"];
            if (value != null)
                initialDelayForFetchingWaveformPartInMs = (int) value;

            value = appSettings["DelayBetweenFetchingWaveformPartsInMs"];
            if (value != null)
                delayBetweenFetchingWaveformPartsInMs = (int)value;

            myDevice = device;
        }

        /// <summary>
        /// Stops measurement and removes the handlers that the SessionController setter added. It
        /// does nothing when no device was given.
        /// </summary>
        public override void Dispose()
        {
            if (myDevice == null)
                return;

            myDevice.StopMeasuring();
            myDevice.MeasurementReceived -= MyDeviceOnMeasurementReceived;
            myDevice.BarReportReceived -= MyDeviceBarReportReceived;
            myDevice.PropertyChanged -= MyDevicePropertyChanged;
        }

        public override void StartInit()
        {
            DoWork(InitR1Unit);
        }

        private void InternalDeviceRemoved(IDevice device)
        {
            // DeviceManager reports removals for every device, so other devices' removals are
            // ignored here.
            if (myDevice != device) 
                return;

            // Re-enters itself synchronously on the dispatcher thread, so status changes and the
            // DeviceRemoved event happen on the UI thread.
            if (myDispatcher != null && !myDispatcher.CheckAccess())
            {
                myDispatcher.Invoke(() => InternalDeviceRemoved(device));
                return;
            }
            // Unsubscribing here means a removal is handled only once per controller.
            DeviceManager.Instance.DeviceRemoved -= InternalDeviceRemoved;
            InstrumentStatus.InstrumentState = InstrumentStates.Disconnected;
            ProbeStatus.Clear();
            mySessionController?.RemoveLastIncompleteMeasurement();
            // If the R1 is still loading data we want to
            //  remove that - the same we would remove for
            //  R5 or X2F.
            if (RemainingWaitTimeForOngoingData > 0)
            {
                mySessionController?.RemoveLoadingMeasurements();
            }
            NotifyPropertyChanged(nameof(ProbeStatus));
            DeviceRemoved?.Invoke(this, device);
        }

        /// <summary>
        /// Fills in identity, display names, icons and production info from the device, then
        /// announces initialisation. Any failure on the way is logged and reported as a local error
        /// instead of being thrown.
        /// </summary>
        private void InitR1Unit()
        {
            try
            {
                InstrumentStatus.Name = myDevice.Name;
                InstrumentStatus.InstrumentState = InstrumentStates.Connected;
                InstrumentStatus.ConnectionType = ConnectionType.Usb;
                InstrumentIdentity = new Identity("R1", string.Empty, myDevice.SerialNumber.ToString(), string.Empty);
                InstrumentStatus.InstrumentIcon = Resources.ic_R1Dark;
                InstrumentStatus.LightImageInstrumentIcon = Resources.ic_R1Light;
                DisplayId = $"452 - {myDevice.SerialNumber}";
                DisplayName = $"{myDevice.Name} - {myDevice.SerialNumber}";
                productionInfo = myDevice.GetProductionInfo();
                OnInstrumentInitialized();
                // Compares the host clock with the device clock, in either direction. A device 20
                // s behind gives |20| > 15 and asks for a time sync; 10 s does not.
                if (Math.Abs(DateTime.Now.Subtract(GetDateTime()).TotalSeconds) > TimeSpan.FromSeconds(15).TotalSeconds)
                {
                    OnTimeNeedsToBeSynchronized();
                }
            }
            catch (Exception e)
            {
                NotifyLocalErrorOccurred(e, Strings.X2Controller_base_unit_connect_fail);
            }
        }
        
        /// <summary>
        /// Logs the technical exception message when there is one, then raises the user-facing
        /// message on the calling thread rather than through the dispatcher.
        /// </summary>
        private void NotifyLocalErrorOccurred(Exception e, string message)
        {
            if (!string.IsNullOrEmpty(e?.Message))
            {
                RsVLogger.Log(e.Message);
            }

            LocalErrorOccurred?.Invoke(message);
        }

        private void OnInstrumentInitialized()
        {
            if (InstrumentInitialized == null)
                return;

            // Queued asynchronously on the dispatcher, so subscribers run after InitR1Unit has
            // moved on.
            myDispatcher.BeginInvoke(InstrumentInitialized, this);
        }

        private void OnTimeNeedsToBeSynchronized()
        {
            if (TimeNeedsToBeSynchronized == null) return;

            myDispatcher.BeginInvoke(new Action(() =>
            {
                TimeNeedsToBeSynchronized.Invoke(this);
            }));
            
        }

        public override BuFirmware InstrumentFirmware
        {
            get
            {
                // Built once and cached; after that the cached value is returned even if the
                // device has since gone away.
                if (myInstrumentFirmware != null) return myInstrumentFirmware;
                if (myDevice == null) return null; // device was disconnected between calls

                myInstrumentFirmware = new BuFirmware(myDevice.Name, myDevice.FirmwareInfo.FirmwareVersion, myDevice.FirmwareName);
                return myInstrumentFirmware;
            }
        }

        public override ProbeSettings GetProbeSettings()
        {
            return ParseSettings(myDevice?.UserSettings);
        }

        /// <summary>
        /// Maps each SDK setting to the domain model by type: Bool, Enum and Range. Settings of any
        /// other type are skipped. A null collection gives null rather than an empty ProbeSettings.
        /// </summary>
        private static ProbeSettings ParseSettings(ReadOnlyCollection<Setting> settings)
        {
            if (settings == null) return null;

            var probeSettings = new ProbeSettings { ProbeKey = "R1" };

            foreach (var setting in settings)
            {
                if (setting is BoolSetting)
                {
                    var sdkSetting = setting as BoolSetting;
                    probeSettings.Items.Add(new BooleanSetting
                    {
                        Key = sdkSetting.Key,
                        Name = sdkSetting.Name,
                        Value = sdkSetting.Value
                    });
                }
                else if (setting is R1Sdk.Settings.EnumSetting)
                {
                    var sdkSetting = setting as R1Sdk.Settings.EnumSetting;
                    var enumSetting = new EnumSetting
                    {
                        Key = sdkSetting.Key,
                        Name = sdkSetting.Name,
                        SaveRequired = sdkSetting.Key == "AMBIENT_DOSE_UNIT" || 
                                       sdkSetting.Key == "AIR_KERMA_DOSE_UNIT" ||
                                       sdkSetting.Key == "COUNT_RATE_UNIT"
                    };
                    foreach (var enumData in sdkSetting.EnumData)
                    {
                        enumSetting.Entries.Add(new EnumSettingEntry
                        {
                            Key = enumData.Key,
                            Name = enumData.Name
                        });
                    }
                    // The domain enum setting holds the key of the selected entry, and
                    // SetProbeSettings sends that key back.
                    enumSetting.Value = sdkSetting.Value.Key;
                    probeSettings.Items.Add(enumSetting);
                }
                else if (setting is R1Sdk.Settings.RangeSetting)
                {
                    var sdkSetting = setting as R1Sdk.Settings.RangeSetting;
                    var rangeSetting = new RangeSetting
                    {
                        Key = sdkSetting.Key,
                        Max = Convert.ToDecimal(sdkSetting.MaxValue),
                        Min = Convert.ToDecimal(sdkSetting.MinValue),
                        Name = sdkSetting.Name,
                        Step = Convert.ToDecimal(sdkSetting.Step),
                        Unit = sdkSetting.Unit,
                        Value = Convert.ToDecimal(sdkSetting.Value)
                    };
                    probeSettings.Items.Add(rangeSetting);
                }
            }
            return probeSettings;
        }

        /// <summary>
        /// The inverse of ParseSettings: each device setting takes the value of the domain item
        /// with the same key and matching type. Unmatched or mistyped items leave the device value
        /// alone, and the save is sent even when nothing changed.
        /// </summary>
        public override void SetProbeSettings(ProbeSettings probeSettings)
        {
            if (myDevice?.UserSettings == null) return;

            foreach (var setting in myDevice.UserSettings)
            {
                if (setting is BoolSetting)
                {
                    var sdkSetting = setting as BoolSetting;
                    // SingleOrDefault throws if probeSettings holds two items with this key; the
                    // `as` cast yields null when the item has a different setting type.
                    var probeSetting = probeSettings.Items.SingleOrDefault(it => it.Key == sdkSetting.Key) as BooleanSetting;
                    if (probeSetting != null) sdkSetting.Value = probeSetting.Value;
                }
                else if (setting is R1Sdk.Settings.EnumSetting)
                {
                    var sdkSetting = setting as R1Sdk.Settings.EnumSetting;
                    var probeSetting = probeSettings.Items.SingleOrDefault(it => it.Key == sdkSetting.Key) as EnumSetting;
                    if (probeSetting != null) sdkSetting.Value = new EnumData { Key = probeSetting.Value };
                }
                else if (setting is R1Sdk.Settings.RangeSetting)
                {
                    var sdkSetting = setting as R1Sdk.Settings.RangeSetting;
                    var probeSetting = probeSettings.Items.SingleOrDefault(it => it.Key == sdkSetting.Key) as RangeSetting;
                    if (probeSetting != null) sdkSetting.Value = (float)probeSetting.Value;
                }
            }
            myDevice.SaveUserSettings();
        }

        /// <summary>
        /// Converts each session id to a string paired with its date. Any failure from the device
        /// returns null, the same as having no device.
        /// </summary>
        public override ReadOnlyCollection<KeyValuePair<string, DateTime>> GetSessionList()
        {
            if (myDevice == null)
                return null;

            try
            {
                var sessionList = myDevice.GetHistorySessionList();
                return new ReadOnlyCollection<KeyValuePair<string, DateTime>>(sessionList.ToList().ConvertAll(it => new KeyValuePair<string, DateTime>(it.Id.ToString(), it.Date)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override SimpleSession GetSession(string sessionId)
        {
            if (myDevice == null)
                return null;

            // Errors from ReadHistorySession are not caught here, unlike in GetSessionList.
            var sdkSession = myDevice.ReadHistorySession(sessionId);
            if (sdkSession == null)
                return null;

            return SdkSession2SimpleSession(sdkSession);
        }

        /// <summary>
        /// Each measurement id is paired with the session id, so later reads can identify the
        /// measurement. The sensor name comes from the lid type as a visible name.
        /// </summary>
        private static SimpleSession SdkSession2SimpleSession(HistorySession historySession)
        {
            var session = new SimpleSession
            {
                MeasurementIds = new List<MeasurementIdentifier>(),
                Id = historySession.Id,
                StartDate = historySession.SessionStartDateTime,
                StopDate = historySession.SessionEndDateTime,
                SensorName = LidTypeHelper.GetVisibleLidTypeName((int)historySession.LidType)
            };
            foreach (var measurementId in historySession.MeasurementIdEnumerator())
            {
                session.MeasurementIds.Add(new MeasurementIdentifier(historySession.Id, measurementId));
            }
            return session;
        }

        /// <summary>
        /// Reads each selected measurement and its waveform from device history, reports progress,
        /// and counts failures in corruptMeasurements without stopping. The list is then parsed
        /// into R1 measurements.
        /// </summary>
        protected override List<IMeasurement> RetrieveAndConvertMeasurements(ref int corruptMeasurements,
            List<MeasurementIdentifier> selectedMeasurements, int totalMeasurements)
        {
            var result = new List<Measurement>();

            // Starts at 1 and is increased after use, so with 4 measurements the reports are 25,
            // 50, 75 and 100 percent.
            int processedMeasurements = 1;
            foreach (var measurementId in selectedMeasurements.Select(it => it.MeasurementId))
            {
                try
                {
                    var percentage = processedMeasurements++ / (float)totalMeasurements * 100f;
                    BackgroundWorker.ReportProgress((int)Math.Round(percentage));

                    var historyMeasurement = myDevice.ReadHistoryMeasurement(measurementId);
                    try
                    {
                        // A waveform with too few samples is tolerated and the measurement is kept
                        // without it. Any other read error is rethrown to the outer catch.
                        historyMeasurement = myDevice.ReadHistoryWaveform(historyMeasurement);
                    }
                    catch (ReadFileException e)
                    {
                        // Don't do anything about it, as we still got a valid measurement.
                        if (e.Error != FileError.WaveformNotEnoughSamples)
                            throw;
                    }

                    result.Add(historyMeasurement);
                    
                    // Checked after the add, so the measurement just read is kept when a cancel
                    // arrives.
                    if (CancelRetrieving)
                        break;
                }
                catch (Exception)
                {
                    // A measurement that failed to read, or whose waveform failed with another
                    // error, is counted and left out of the result.
                    corruptMeasurements++;
                }
            }
            
            foreach (var data in result)
            {
                UpdateIconAndPanelForMeasurement(data);
            }

            // Icons and panels are updated for every read measurement; EndOfHistory entries are
            // not measurements and are dropped before parsing.
            return new List<IMeasurement>(result.Where(x => x.Type != R1Sdk.Models.MeasurementType.EndOfHistory).Select(measurement => R1MeasurementParser.ParseR1MeasurementReport(measurement, myDevice, productionInfo)).ToList());
        }

        /// <summary>
        /// Sets the one-shot flag that the retrieval loop reads after each measurement.
        /// </summary>
        protected override void CancelRetrieveMeasurements()
        {
            CancelRetrieving = true;
        }

        /// <summary>
        /// Only live measurements are paused; bar reports and settings changes keep arriving. It
        /// must be paired with ResetAfterImport, which re-adds the handler removed here.
        /// </summary>
        public override void PrepareForImport()
        {
            myDevice.StopMeasuring();
            myDevice.MeasurementReceived -= MyDeviceOnMeasurementReceived;
            mySessionController.RemoveLastIncompleteMeasurement();
            SendDoseBarInfo(new DoseBarInfo(0, 0, false));
        }

        /// <summary>
        /// Calling this without a prior PrepareForImport would subscribe the measurement handler a
        /// second time.
        /// </summary>
        public override void ResetAfterImport()
        {
            myDevice.MeasurementReceived += MyDeviceOnMeasurementReceived;
            myDevice.StartMeasuring();
        }

        /// <summary>
        /// Packs each device feedback file into an in-memory zip as an entry named by its key. Any
        /// read failure discards the archive and throws one IOException instead.
        /// </summary>
        public override byte[] GetInstrumentLogsAsZip()
        {
            var exceptions = new List<string>();
            using (var zipstream = new MemoryStream())
            {
                // leaveOpen is true so the memory stream stays readable after the archive is
                // disposed. Disposing the archive first writes the zip directory before ToArray
                // runs.
                using (var archive = new System.IO.Compression.ZipArchive(zipstream, ZipArchiveMode.Create, true))
                {
                    try
                    {
                        foreach (var file in myDevice.GetFeedbackFiles())
                        {
                            using (var entryStream = archive.CreateEntry(file.Key).Open())
                            using (var dataStream = new MemoryStream(file.Value))
                                dataStream.CopyTo(entryStream);
                        }
                    }
                    catch (Exception)
                    {
                        exceptions.Add("Failed reading log.");
                    }
                }
 
                if (exceptions.Any())
                    throw new IOException(string.Join(", ", exceptions));

                return zipstream.ToArray();
            }
        }

        /// <summary>
        /// Device errors on store are swallowed, so callers, including PerformAction, get no sign
        /// of failure.
        /// </summary>
        public override void StoreMeasurement()
        {
            try
            {
                myDevice.StoreMeasurement();
            }
            catch (Exception)
            {
            }
        }

        public override void SetDateTime(DateTime dateTime)
        {
            myDevice.SetDateTime(dateTime);
        }

        public override DateTime GetDateTime()
        {
            return myDevice.GetDateTime();
        }

        /// <summary>
        /// Only a change to UserSettings rebuilds the probe status.
        /// </summary>
        private void MyDevicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // change in settings, update settings
            if (e.PropertyName != nameof(IDevice.UserSettings)) return;
            ConnectedR1Sensor(myDevice);
        }

        private void MyDeviceBarReportReceived(object sender, BarReport e)
        {
            if (myDispatcher == null)
                return;

            // Peak and percentage arrive scaled by 100 and are divided down, so a percentage of 75
            // becomes 0.75.
            SendDoseBarInfo(new DoseBarInfo(e.Peak / 100f, e.Percentage / 100f, e.Saturated));

            if (SurveyModeChanged == null || mySurveyModeChangeSent)
                return;

            mySurveyModeChangeSent = true;

            myDispatcher.BeginInvoke(SurveyModeChanged, new SurveyModeChangedArgs(myCurrentSurveyMode, true));
        }

        private void SendDoseBarInfo(DoseBarInfo doseBarInfo)
        {
            if (DoseBarChanged != null)
                myDispatcher.BeginInvoke(DoseBarChanged, new DoseBarChangedArgs(doseBarInfo));
        }

        /// <summary>
        /// Processing is moved to a thread-pool task so the device's event thread is not held up by
        /// parsing and session work.
        /// </summary>
        private void MyDeviceOnMeasurementReceived(object sender, Measurement measurement)
        {
            Task.Run(() => MyDeviceOnMeasurementReceivedImplementation(measurement));
        }

        /// <summary>
        /// Each measurement is parsed, recorded in the session and added to the current waveform. A
        /// Standard-type measurement ends that waveform, and the next one starts a new waveform.
        /// </summary>
        private void MyDeviceOnMeasurementReceivedImplementation(Measurement measurement)
        {
            lock (onMeasurementReceivedLock)
            {
                UpdateIconAndPanelForMeasurement(measurement);

                var r1Measurement = R1MeasurementParser.ParseR1MeasurementReport(measurement, myDevice, productionInfo);
                UpdateCurrentCf(r1Measurement);
                UpdateParameterKeyNames(r1Measurement);
                mySessionController.AddMeasurement(r1Measurement, true);

                if (ongoingWaveform == null)
                {
                    ongoingWaveform = new R1Waveform(initialDelayForFetchingWaveformPartInMs, delayBetweenFetchingWaveformPartsInMs);
                    ongoingWaveform.WaveformReady += OngoingWaveformWaveformReady;
                }
                // Samples build up across measurements in one waveform until a Standard
                // measurement closes it.
                ongoingWaveform.AddNewSample(r1Measurement);

                if (measurement.Type == R1Sdk.Models.MeasurementType.Standard)
                {
                    // The waveform is registered before Finish, so a WaveformReady raised during
                    // Finish finds its entry and removes it.
                    CleanOldPendingWaveforms();
                    lock (pendingWaveforms)
                        pendingWaveforms.Add(ongoingWaveform, DateTime.Now);
                    ongoingWaveform.Finish(r1Measurement, (R1Sdk.Device.R1Device) myDevice);
                    // Clearing the field makes the next measurement create a fresh waveform with
                    // its own ready subscription.
                    ongoingWaveform = null;
                }
            }
        }

        /// <summary>
        /// Reads the GM and SS calibration percentages from the first metadata block. A missing or
        /// empty value resets the factor to 1, and the text is parsed with the current culture.
        /// </summary>
        private void UpdateCurrentCf(R1Measurement r1Measurement)
        {
            if (!IsSupportingFieldCalibration)
                return;

            var data = r1Measurement?.Metadata?.Data?.FirstOrDefault()?.Data;
            var strGmCfValue = data?.FirstOrDefault(x => x.Key == "GmCfPercent")?.Text;
            var strSsCfValue = data?.FirstOrDefault(x => x.Key == "SsCfPercent")?.Text;

            CurrentGmCf = string.IsNullOrEmpty(strGmCfValue) ? 1 : float.Parse(strGmCfValue, System.Globalization.CultureInfo.CurrentCulture);
            CurrentSsCf = string.IsNullOrEmpty(strSsCfValue) ? 1 : float.Parse(strSsCfValue, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Drops waveforms registered more than 5 minutes ago and unhooks their ready handler; one
        /// registered 6 minutes ago goes, one from 4 minutes ago stays.
        /// </summary>
        private void CleanOldPendingWaveforms()
        {
            lock (pendingWaveforms)
            {
                List<R1Waveform> oldWaveforms = new List<R1Waveform>();
                foreach (var pendingWaveform in pendingWaveforms)
                {
                    if ((DateTime.Now - pendingWaveform.Value).TotalMinutes > 5)
                    {
                        pendingWaveform.Key.WaveformReady -= OngoingWaveformWaveformReady;
                        oldWaveforms.Add(pendingWaveform.Key);
                    }
                }
                // Removal happens after the loop because a Dictionary cannot be changed while it
                // is being enumerated.
                foreach (var oldWaveform in oldWaveforms)
                {
                    pendingWaveforms.Remove(oldWaveform);
                }
            }
        }

        /// <summary>
        /// Unhooks itself and removes the finished waveform, so it no longer counts toward
        /// RemainingWaitTimeForOngoingData.
        /// </summary>
        private void OngoingWaveformWaveformReady(R1Waveform sendingWaveform, R1Measurement measurement)
        {
            sendingWaveform.WaveformReady -= OngoingWaveformWaveformReady;

            lock (pendingWaveforms)
            {
                if (pendingWaveforms.ContainsKey(sendingWaveform))
                    pendingWaveforms.Remove(sendingWaveform);
            }
        }

        /// <summary>
        /// Adds a panel layout and a detector icon to the session the first time each lid type is
        /// seen, keyed by the lid type's string. Nothing happens while there is no session.
        /// </summary>
        private void UpdateIconAndPanelForMeasurement(Measurement measurement)
        {
            if (mySessionController?.Session == null)
                return;

            if (!mySessionController.Session.HasPanelLayout(measurement.LidType.ToString()))
            {
                mySessionController.AddPanelLayout(R1MeasurementParser.ParsePanelLayoutFromBaseUnit(measurement));
            }

            if (!mySessionController.Session.HasDetectorIcon(measurement.LidType.ToString()))
            {
                mySessionController.Session.AddDetectorIcon(new Detector
                {
                    Key = measurement.LidType.ToString(),
                    Icon = (byte[]) (new System.Drawing.ImageConverter()).ConvertTo(Resources.ic_R1Dark, typeof(byte[]))
                });
            }
        }


        /// <summary>
        /// Runs synchronously on the dispatcher thread. It reuses the first probe status entry, so
        /// the controller shows at most one probe.
        /// </summary>
        private void ConnectedR1Sensor(IDevice device)
        {
            if (myDispatcher != null && !myDispatcher.CheckAccess())
            {
                myDispatcher.Invoke(() => ConnectedR1Sensor(device));
                return;
            }
            var probeStatus = ProbeStatus.FirstOrDefault();
            if (probeStatus == null)
            {
                probeStatus = new InstrumentCommunication.ProbeStatus();
                ProbeStatus.Add(probeStatus);
            }
            SetProbeStatus(probeStatus, device as R1Device);
            NotifyPropertyChanged("ProbeStatus");
        }

        /// <summary>
        /// Status and settings are read fresh from the device; the probe is always shown as Ready
        /// and Continuous, with no icon.
        /// </summary>
        private void SetProbeStatus(InstrumentCommunication.ProbeStatus probeStatus, R1Device device)
        {
            var status = device.GetStatus();
            var settings = GetProbeSettings();
            probeStatus.Key = status.LidType.ToString();
            probeStatus.Name = LidTypeHelper.GetVisibleLidTypeName((int)status.LidType);
            probeStatus.ProbeSettings = settings;
            probeStatus.ProbeIcon = null; 
            probeStatus.State = InstrumentCommunication.ProbeStatus.ProbeState.Ready;
            probeStatus.Type = InstrumentCommunication.ProbeStatus.ProbeType.Continuous;
            // The single Store action is keyed by lid type, and PerformAction answers it.
            probeStatus.Actions = new ObservableCollection<SensorAction>
            {
                new SensorAction(status.LidType.ToString(), "Store", "Store", null, true)
            };
        }

        /// <summary>
        /// Sensor and action keys are ignored, since Store is the only action this controller
        /// offers.
        /// </summary>
        public override void PerformAction(string sensorKey, string actionKey)
        {
            StoreMeasurement();
        }

        public override List<PanelLayout> GetPanelLayouts()
        {
            // Panel layouts are instead added to the session for each measurement by
            // UpdateIconAndPanelForMeasurement.
            return new List<PanelLayout>();
        }

        /// <summary>
        /// Renames legacy rate keys to R1DoseRate in stored measurements. In each of the scaled,
        /// unscaled and waveform collections only the first matching entry is renamed. Nothing is
        /// checked when no scaled value has an old key.
        /// </summary>
        public static void UpdateMeasurementToLatestFormat(IMeasurement measurement)
        {
            if (!measurement.ScaledValues.Any(x => R1MeasurementParser.IsOldKeyForR1Rate(x.Key)))
                return;

            foreach (var x in measurement.ScaledValues)
            {
                if (R1MeasurementParser.IsOldKeyForR1Rate(x.Key))
                {
                    x.Key = "R1DoseRate";
                    break;
                }
            }

            foreach (var x in measurement.UnscaledValues)
            {
                if (R1MeasurementParser.IsOldKeyForR1Rate(x.Key))
                {
                    x.Key = "R1DoseRate";
                    break;
                }
            }

            foreach (var x in measurement.Waveforms)
            {
                if (R1MeasurementParser.IsOldKeyForR1Rate(x.Key))
                {
                    x.ModifyKey("R1DoseRate");
                    break;
                }
            }
        }

        public override void StartFieldCalibration(byte lidType, byte gmCfPercent, byte ssCfPercent)
        {
            // Removing before adding keeps repeated starts from subscribing the preview handler
            // more than once.
            myDevice.CfPreviewReportReceived -= DeviceCfPreviewReportReceived;
            myDevice.CfPreviewReportReceived += DeviceCfPreviewReportReceived;
            ((R1Device)myDevice).StartFieldCalibration((LidType)lidType, gmCfPercent, ssCfPercent);
        }

        /// <summary>
        /// We have previous models way of deciding whether a measurement value should show a TooHigh or TooFast value,
        /// but now we switch to have the error show the ">" sign along with the unit in such cases.
        /// So just always show the error message for the generic ScaledValue. 
        /// </summary>
        private void DeviceCfPreviewReportReceived(object sender, CfPreviewReport e)
        {
            // A scaled value shown as "---" becomes "> " followed by its unit; otherwise the
            // device's own error text is kept. Unscaled values always pass their error text
            // through unchanged.
            Func<R1Sdk.Models.MeasurementValue, KeyValuePair<string, string>> CreateMeasurementValueError = (R1Sdk.Models.MeasurementValue scaledValue) =>
            {
                var errorString = scaledValue.ValueString == "---" ? $"> {scaledValue.Unit}" : scaledValue.Error;
                return new KeyValuePair<string, string>(string.Empty, errorString);
            };
            // Builds one entry for the GM context and one for the SS context, each with its
            // percentage and scaled and unscaled values.
            var report = new CalibrationPreviewReport(
                new List<CalibrationValue>
                {
                    new CalibrationValue
                    {
                        Context = "Gm",
                        Percent = e.GmCfPercent,
                        ScaledValue = new Session.MeasurementValue(string.Empty, string.Empty, e.GmScaledValue.Unit, e.GmScaledValue.Value, 0, CreateMeasurementValueError(e.GmScaledValue)),
                        UnscaledValue = new Session.MeasurementValue(string.Empty, string.Empty, e.GmUnscaledValue.Unit, e.GmUnscaledValue.Value, 0, new KeyValuePair<string, string>(string.Empty, e.GmUnscaledValue.Error))
                    },
                    new CalibrationValue
                    {
                        Context = "Ss",
                        Percent = e.SsCfPercent,
                        ScaledValue = new Session.MeasurementValue(string.Empty, string.Empty, e.SsScaledValue.Unit, e.SsScaledValue.Value, 0, CreateMeasurementValueError(e.SsScaledValue)),
                        UnscaledValue = new Session.MeasurementValue(string.Empty, string.Empty, e.SsUnscaledValue.Unit, e.SsUnscaledValue.Value, 0, new KeyValuePair<string, string>(string.Empty, e.SsUnscaledValue.Error))
                    }
                });
            
            OnCalibrationValueReceived(report);
        }

        public override void StopFieldCalibration()
        {
            // Unhooked before the device stops, so no preview report reaches the handler after the
            // stop request.
            myDevice.CfPreviewReportReceived -= DeviceCfPreviewReportReceived;
            ((R1Device)myDevice).StopFieldCalibration();
        }

        /// <summary>
        /// Writes the chosen calibration to the device directly, with no preview handler involved.
        /// </summary>
        public override void WriteFieldCalibration(bool enableCf, byte lidType, byte gmCfPercent, byte ssCfPercent)
        {
            ((R1Device)myDevice).WriteFieldCalibration(enableCf, (LidType)lidType, gmCfPercent, ssCfPercent);
        }
        
        /// <summary>
        /// Raised on the calling thread; ConnectedR1Sensor and InternalDeviceRemoved call it only
        /// after moving to the dispatcher.
        /// </summary>
        private void NotifyPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }
}
