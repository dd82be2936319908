/*
 * Turns a UsbConnection's command set into a device object that reads settings, history,
 * screenshots and live reports. The constructor sets the ack interval and reads firmware info and
 * identity, falling back to placeholder values when a call throws, and subscribes to connection
 * events. Only when the protocol version is accepted does it read the measurement-type and unit
 * files into a MeasurementInfo, attach a MeasurementBuilder and load user settings. Bar and CF
 * preview reports are re-raised on thread-pool tasks. Lid and setting changes reload UserSettings
 * in the background, which raises PropertyChanged. History reads all go through HistoryFileParser
 * with this device's serial number and name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using NLog;
using R1Sdk.Commands;
using R1Sdk.Files;
using R1Sdk.Helpers;
using R1Sdk.Measurements;
using R1Sdk.Models;
using R1Sdk.Settings;

namespace R1Sdk.Device
{
    public class R1Device : IDevice, IDisposable, INotifyPropertyChanged
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sent once to the device in the constructor; a failure there is swallowed, so
        /// construction still continues.
        /// </summary>
        private const ushort AckInterval = 32;
        private readonly UsbConnection connection;
        private readonly FileManager fileManager;

        private readonly FileParser parser = new FileParser();
        private readonly MeasurementInfo measurementInfo;
        private bool selected;
        /// <summary>
        /// Replaced as a whole by each ReadUserSettings call, never modified in place.
        /// </summary>
        private ReadOnlyCollection<Setting> userSettings;
        private bool getHiddenUserSettings;
        /// <summary>
        /// One cache shared by GetHistorySessionList and ReadHistorySession for the life of this
        /// device.
        /// </summary>
        private HistorySessionCache historySessionCache = new HistorySessionCache();

        public event EventHandler<Measurement> MeasurementReceived;

        public event EventHandler<BarReport> BarReportReceived;

        public event EventHandler<CfPreviewReport> CfPreviewReportReceived;

        public uint SerialNumber { get; private set; }

        public string Name { get; }

        public string FirmwareName { get; }

        public FirmwareInfo FirmwareInfo { get; }

        public Identity Identity { get; private set; }

        public Dictionary<string, string> UnitsKeyValue { get; }

        public bool IsProtocolVersionOk => connection.Commands.IsProtocolVersionOk;

        public ReadOnlyCollection<Setting> UserSettings
        {
            get => userSettings;
            private set
            {
                // This is a reference comparison, and ReadUserSettings always builds a new
                // collection, so every reload raises PropertyChanged.
                if (userSettings == value)
                {
                    return;
                }

                userSettings = value;
                OnPropertyChanged(nameof(UserSettings));
            }
        }

        public bool IsSelected
        {
            get => selected;
            set
            {
                if (selected == value)
                {
                    return;
                }
                selected = value;
                OnPropertyChanged(IsSelectedPropertyName);
            }
        }

        /// <summary>
        /// Lets PropertyChanged subscribers match the event name without hard-coding the string.
        /// </summary>
        public static string IsSelectedPropertyName => nameof(IsSelected);

        /// <summary>
        /// The connection must already be open, because Commands is only assigned in
        /// UsbConnection.Open.
        /// </summary>
        internal R1Device(UsbConnection connection)
        {
            this.connection = connection;
            try
            {
                connection.Commands.SetAckInterval(AckInterval);
            }
            catch (Exception e)
            {
            }

            fileManager = new FileManager(connection.Commands);
            try
            {
                // If this throws, a placeholder FirmwareInfo is used, and FirmwareName below takes
                // its name.
                FirmwareInfo = connection.Commands.GetFirmwareInfo();
            }
            catch (Exception e)
            {
                FirmwareInfo = new FirmwareInfo(0, 0, 0, 0, 0, "N/A");
            }

            // Must run before SerialNumber and Name are copied from Identity below.
            RefreshIdentity();

            connection.BackgroundException += ConnectionBackgroundException;
            connection.Commands.BarReportReceived += CommandsBarReportReceived;
            connection.Commands.CfPreviewReportReceived += CommandsCfPreviewReportReceived;
            connection.Commands.LidChanged += LidChanged;
            connection.Commands.SettingChanged += SettingChanged;

            FirmwareName = FirmwareInfo.FirmwareName;
            SerialNumber = Identity.SerialNumber;
            Name = Identity.Name;

            // When this is false, measurementInfo, UnitsKeyValue and UserSettings stay null, and
            // the history, CF preview and settings members that use them get null.
            if (IsProtocolVersionOk) // Never do more communication if protocol version not OK.
            {
                var measurementTypes = parser.ReadMeasurementTypes(fileManager.ReadFile("info/meastypes.json", 0U, 0U));
                var unitStrings = parser.ReadUnitStrings(fileManager.ReadFile("info/units.json", 0U, 0U));
                measurementInfo = new MeasurementInfo(measurementTypes, unitStrings);
                // The builder is given this device and measurementInfo, and its
                // MeasurementReceived events are forwarded through
                // MeasurementBuilderMeasurementReceived.
                var measurementBuilder = new MeasurementBuilder(connection.Commands, measurementInfo, this);
                measurementBuilder.MeasurementReceived += MeasurementBuilderMeasurementReceived;
                // ToDictionary throws ArgumentException if two measurement types share a Key.
                UnitsKeyValue = measurementTypes.ToDictionary(it => it.Key, it => it.Name);
                ReadUserSettings();
            }
        }

        private void RefreshIdentity()
        {
            try
            {
                Identity = connection.Commands.GetIdentity();
            }
            catch (Exception e)
            {
                Identity = new Identity(666, "N/A");
            }
        }

        /// <summary>
        /// Reads the list of file names first, then one file read per name; a name listed twice
        /// makes Add throw.
        /// </summary>
        public Dictionary<string, byte[]> GetFeedbackFiles()
        {
            Dictionary<string, byte[]> feedbackFiles = new Dictionary<string, byte[]>();

            var FeedBackFileNames = parser.GetFeedbackFileNames(fileManager.ReadFile("info/feedback-files.txt", 0U, 0U));

            foreach (var fileName in FeedBackFileNames)
            {
                feedbackFiles.Add(fileName, fileManager.ReadFile(fileName, 0U, 0U));
            }

            return feedbackFiles;
        }

        public Status GetStatus()
        {
            return connection.Commands.GetStatus();
        }

        public ProductionInfo GetProductionInfo()
        {
            return connection.Commands.GetProductionInfo();
        }

        public void StartMeasuring()
        {
            connection.Commands.EnableReport(ReportFlags.Measurement | ReportFlags.Bar);
        }

        /// <summary>
        /// Preview reporting is enabled before the parameters are sent, so the resulting reports
        /// arrive through CommandsCfPreviewReportReceived. The command is sent asynchronously,
        /// without waiting for a reply.
        /// </summary>
        public void StartFieldCalibration(LidType lidType, byte gmCfPercent, byte ssCfPercent)
        {
            connection.Commands.EnableReport(ReportFlags.CfPreview);
            CfPreviewParameters para = new CfPreviewParameters(lidType, gmCfPercent, ssCfPercent);

            using (var paraStream = new MemoryStream())
            {
                var writer = new EndianBinaryWriter(new BinaryWriter(paraStream), false);
                para.Serialize(writer);

                var customParameters = new CustomParameters(paraStream.ToArray());
                connection.Commands.SendAsyncCommand((ushort) R1CommandId.SetCfPreview, customParameters);
            }
        }

        public void StopFieldCalibration()
        {
            connection.Commands.DisableReport(ReportFlags.CfPreview);
        }

        /// <summary>
        /// Stops the preview, then writes the parameters with a synced command that waits up to the
        /// default timeout. It then reloads UserSettings so they show the values the device now
        /// holds.
        /// </summary>
        public void WriteFieldCalibration(bool enableCf, LidType lidType, byte gmCfPercent, byte ssCfPercent)
        {
            connection.Commands.DisableReport(ReportFlags.CfPreview);

            SetCfParameters para = new SetCfParameters(enableCf, lidType, gmCfPercent, ssCfPercent);

            using (var paraStream = new MemoryStream())
            {
                var writer = new EndianBinaryWriter(new BinaryWriter(paraStream), false);
                para.Serialize(writer);

                var customParameters = new CustomParameters(paraStream.ToArray());
                connection.Commands.SendSyncedCommand((ushort)R1CommandId.SetCf, customParameters, PelnorenCommands.DefaultTimeout);
            }

            ReadUserSettings();
        }

        public void StopMeasuring()
        {
            connection.Commands.DisableReport(ReportFlags.Measurement | ReportFlags.Bar);
        }

        public void StoreMeasurement()
        {
            connection.Commands.StoreMeasurement();
        }

        /// <summary>
        /// Makes one GetSetting round trip per setting and overwrites each Data, which raises that
        /// setting's PropertyChanged.
        /// </summary>
        private void PopulateSettingsWithValue(IEnumerable<Setting> settings, SettingGroup settingGroup)
        {
            foreach (var setting in settings)
            {
                setting.Data = connection.Commands.GetSetting(settingGroup, setting.Id);
            }
        }

        /// <summary>
        /// Reads the setting definitions, fills in live values, and only then publishes the list,
        /// so UserSettings never holds unfilled entries. This runs on the caller's thread or on a
        /// thread-pool task from LidChanged and SettingChanged, and PropertyChanged fires on
        /// whichever thread ran it.
        /// </summary>
        private void ReadUserSettings()
        {
            var userSettingsList = parser.ReadSettings(fileManager.ReadFile("settings/user.json", getHiddenUserSettings ? 1U : 0U, 0U));
            PopulateSettingsWithValue(userSettingsList, SettingGroup.User);
            UserSettings = new ReadOnlyCollection<Setting>(userSettingsList);
        }

        /// <summary>
        /// Writes every setting first, then issues a single StoreSettings for the whole group.
        /// </summary>
        private void SaveSettings(IEnumerable<Setting> settings, SettingGroup settingGroup)
        {
            foreach (var setting in settings)
            {
                connection.Commands.SetSetting(settingGroup, setting.Id, setting.Data);
            }
            connection.Commands.StoreSettings(settingGroup);
        }

        /// <summary>
        /// Saves the current Data values in UserSettings; Data can only be set from inside this
        /// assembly.
        /// </summary>
        public void SaveUserSettings()
        {
            SaveSettings(UserSettings, SettingGroup.User);
        }

        /// <summary>
        /// Reads the raw display content file from the device and converts it to a bitmap.
        /// </summary>
        public Image TakeScreenshot()
        {
            ScreenContentConverter converter = new ScreenContentConverter();
            byte[] content = fileManager.ReadFile("display/content.bin", 0U, 0U);
            return converter.ToBitmap(content);
        }

        public void SetDateTime(DateTime dateTime)
        {
            // The device clock is set and read in UTC; conversion to and from local time happens
            // only on this side.
            connection.Commands.SetDateTimeUtc(dateTime.ToUniversalTime());
        }

        public DateTime GetDateTime()
        {
            return connection.Commands.GetDateTimeUtc().ToLocalTime();
        }

        public void PressButton(ButtonId id, ButtonPressType type)
        {
            connection.Commands.PressButton(id, type);
        }

        public void Reboot()
        {
            connection.Commands.Reboot();
        }

        public void ShutDown()
        {
            connection.Commands.ShutDown();
        }

        public HistorySessionList GetHistorySessionList()
        {
            return HistoryFileParser.ReadHistorySessionList(fileManager, Identity.SerialNumber.ToString(), historySessionCache);
        }

        public HistorySession ReadHistorySession(string id)
        {
            return HistoryFileParser.ReadHistorySession(fileManager, id, measurementInfo, Identity.SerialNumber.ToString(), Identity.Name, historySessionCache);
        }

        public Measurement ReadHistoryMeasurement(string measurementId)
        {
            // The string id is parsed to a numeric measurement number, a one-element list is
            // requested, and element 0 is returned.
            var id = UniqueIdHelper.ParseIdToSessionOrMeasurementNrInInstrument(measurementId);
            return HistoryFileParser.ReadHistoryMeasurements(fileManager, measurementInfo, Identity.SerialNumber.ToString(), Identity.Name, new List<uint> { id }, false)[0];
        }

        public Measurement ReadHistoryWaveform(Measurement measurement)
        {
            return HistoryFileParser.ReadHistoryWaveform(fileManager, measurement);
        }

        public List<float> ReadHistoryWaveformPart(uint measurementId, uint offset)
        {
            return HistoryFileParser.ReadHistoryWaveformPart(fileManager, measurementId, offset);
        }

        private static void ConnectionBackgroundException(Exception e)
        {
            Log.Error(e);
        }

        private void CommandsBarReportReceived(object sender, BarReport e)
        {
            // The handler is copied before Task.Run, so the task invokes the subscribers present
            // when the report arrived.
            var eventHandler = BarReportReceived;
            // Subscribers run on a thread-pool thread, so the thread delivering
            // reports does not wait on them.
            Task.Run(() => eventHandler?.Invoke(this, e));
        }

        private void CommandsCfPreviewReportReceived(object sender, CfPreviewReportParameters e)
        {
            // Must run before CfPreviewReport is read, because it builds the report using
            // measurementInfo.
            e.CreateReport(measurementInfo);
            var eventHandler = CfPreviewReportReceived;
            var report = e.CfPreviewReport;
            Task.Run(() => eventHandler?.Invoke(this, report));
        }

        private void LidChanged(object sender, LidType e)
        {
            // The reload runs on a thread-pool task, so this handler returns at once.
            Task.Run(() =>
            {
                ReadUserSettings();
            });
        }

        private void SettingChanged(object sender, SettingChangedParameters e)
        {
            // As with LidChanged, the reload runs on a thread-pool task.
            Task.Run(() =>
            {
                ReadUserSettings();
            });


        }

        /// <summary>
        /// Removes the background-exception and report handlers, then closes the connection.
        /// </summary>
        public void Dispose()
        {
            connection.BackgroundException -= ConnectionBackgroundException;
            connection.Commands.BarReportReceived -= CommandsBarReportReceived;
            connection.Commands.CfPreviewReportReceived -= CommandsCfPreviewReportReceived;
            connection.Close();
        }

        public override string ToString()
        {
            return $"SN:{SerialNumber} FW:{FirmwareInfo.FirmwareVersion} FWN:{FirmwareInfo.FirmwareName} PV:{FirmwareInfo.ProtocolVersion}({connection.Commands.ProtocolVersionMajor}.{connection.Commands.ProtocolversionMinor})";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Forwarded synchronously on the builder's thread, unlike bar and CF preview reports.
        /// </summary>
        private void MeasurementBuilderMeasurementReceived(object sender, Measurement e)
        {
            MeasurementReceived?.Invoke(this, e);
        }
    }
}
