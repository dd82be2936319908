/*
 * Wraps a CommandQueue with typed calls for the device protocol and turns unrequested device
 * messages into .NET events. Each outgoing call builds an ICommandParameters payload, or passes
 * none, tags it with an R1CommandId and hands it to the inherited SendSyncedCommand or
 * GetParameters with the shared timeout. Most calls hold commandLock, so those calls run one at a
 * time. Incoming traffic comes in through the queue's MessageReceived event.
 * CommandQueueMessageReceived decodes it by key and raises it again as an event, while file-read
 * messages go to a ReadFileHandler whose own events are forwarded. The protocol version checks
 * query firmware info lazily and cache the result for the life of the instance.
 */
using R1Sdk.Communication;
using R1Sdk.Exceptions;
using R1Sdk.Files;
using R1Sdk.Helpers;
using R1Sdk.Models;
using PelnorenLib;
using PelnorenLib.General;
using PelnorenLib.Hid;
using R1Sdk.Communication.Files;
using R1Sdk.CustomEvents;
using R1Sdk.Settings;
using System;

namespace R1Sdk.Commands
{
    /// <summary>
    /// The values are the ushort message keys used in both directions. Some keys are sent as
    /// commands and also decoded as incoming messages: ReadFile is sent by ReadFileCommand and read
    /// back as the start-of-file reply. The members are not in numeric order, and only their values
    /// matter.
    /// </summary>
    internal enum R1CommandId : ushort
    {
        Initialize = 0x00,
        GetInfo = 0x01,
        EnableReport = 0x02,
        DisableReport = 0x03,
        DiodeReport = 0x04,
        GmReport = 0x05,
        MeasurementReport = 0x06,
        BarReport = 0x07,
        MeasureVoltages = 0x08,
        ReadFlash = 0x09,
        ReadFlashData = 0x0A,
        ReadFlashEnd = 0x0B,
        ReadFile = 0x0C,
        ReadFileData = 0x0D,
        ReadFileEnd = 0x0E,
        WriteFlash = 0x0F,
        GetSetting = 0x10,
        SetSetting = 0x11,
        SettingChanged = 0x12,
        GetDateTime = 0x13,
        SetDateTime = 0x14,
        SetSerialNumber = 0x15,
        EraseFlash = 0x16,
        WriteFileBegin = 0x17,
        WriteFileData = 0x18,
        WriteFileEnd = 0x19,
        PressButton = 0x1A,
        DebugMessage = 0x1B,
        StoreSettings = 0x1C,
        GetStatus = 0x1D,
        MeasurementValueReport = 0x20,
        SetDeviceName = 0x21,
        GetFirmwareInfo = 0x22,
        GetIdentity = 0x23,
        ResetHistory = 0x24,
        StoreMeasurement = 0x25,
        FirmwareTest = 0x26,
        ProductionFinalization = 0x27,
        FactoryReset = 0x29,
        EnterBootLoader = 0x2C,
        LidChanged = 0x2A,
        AdjustmentReport = 0x2B,
        ButtonEvent = 0x2D,
        GetProductionInfo = 0x2F,
        Reboot = 0x2E,
        SetHardwareRevisions = 0x30,
        ShutDown = 0x31,
        ScreenTest = 0x32,
        SetAckInterval = 0x33,
        Ack = 0x34,
        CfPreviewReport = 0x35,
        SetCf = 0x36,
        SetCfPreview = 0x37
    }

    internal class R1Commands : PelnorenCommands
    {
        /// <summary>
        /// Passed as the timeout to every direct SendSyncedCommand and GetParameters call in this
        /// class. Whole-file transfers through fileReader and fileWriter do not pass it from here.
        /// </summary>
        private const int timeout = 2500;
        /// <summary>
        /// The major and minor versions are compared separately against what GetFirmwareInfo
        /// reports, and each result is cached in its own field.
        /// </summary>
        private const ushort myProtocolVersionMajor = 13;
        private const ushort myProtocolVersionMinor = 0;

        /// <summary>
        /// Receives the ReadFile, ReadFileData and ReadFileEnd messages from
        /// CommandQueueMessageReceived. Its FileReceived and ReadFileProgress events are raised
        /// again from this class with this instance as sender.
        /// </summary>
        private readonly ReadFileHandler readFileHandler;
        /// <summary>
        /// Both the reader and the writer are built with this instance, and ReadFile and WriteFile
        /// hand whole transfers to them.
        /// </summary>
        private readonly FileReader fileReader;
        private readonly FileWriter fileWriter;

        /// <summary>
        /// Null means the version has not been checked yet. The first read of the matching property
        /// fills the field, and nothing in this class resets it.
        /// </summary>
        private bool? myIsProtocolVersionMajorOk;
        private bool? myIsProtocolVersionMinorOk;

        /// <summary>
        /// These are invoked inside CommandQueueMessageReceived, so handlers run synchronously on
        /// whichever thread raised the queue's MessageReceived.
        /// </summary>
        public event EventHandler<string> DebugMessageReceived;
        public event EventHandler<DiodeReport> DiodeReportReceived;
        public event EventHandler<GmReport> GmReportReceived;
        public event EventHandler<MeasurementReportParameters> MeasurementReportReceived;
        public event EventHandler<MeasurementValueReportParameters> MeasurementValueReportReceived;
        public event EventHandler<AdjustmentReport> AdjustmentReportReceived;
        public event EventHandler<BarReport> BarReportReceived;
        public event EventHandler<CfPreviewReportParameters> CfPreviewReportReceived;
        public event EventHandler<FileReceivedEventArgs> FileReceived;
        public event EventHandler<FileProgressEventArgs> ReadFileProgress;
        public event EventHandler<LidType> LidChanged;
        public event EventHandler<SettingChangedParameters> SettingChanged;
        public event EventHandler<ButtonId> ButtonEventReceived;

        /// <summary>
        /// The &amp;&amp; short-circuits, so a major mismatch means the minor version is never
        /// queried. For example, if the firmware reports 13.2, the major check is true and the
        /// minor check is false, so the result is false, after two GetFirmwareInfo round trips on
        /// the first call.
        /// </summary>
        public bool IsProtocolVersionOk => IsProtocolVersionMajorOk && IsProtocolVersionMinorOk;

        public ushort ProtocolVersionMajor => myProtocolVersionMajor;

        public ushort ProtocolversionMinor => myProtocolVersionMinor;

        public bool IsProtocolVersionMajorOk
        {
            get
            {
                if (!myIsProtocolVersionMajorOk.HasValue)
                {
                    try
                    {
                        // GetFirmwareInfo is not cached, so this sends a real command to the
                        // device. It runs only the first time the property is read.
                        myIsProtocolVersionMajorOk = GetFirmwareInfo().ProtocolVersionMajor == myProtocolVersionMajor;
                    }
                    catch
                    {
                        // Any failure, including a timeout, is cached as false and never retried.
                        myIsProtocolVersionMajorOk = false;
                    }
                }
                return myIsProtocolVersionMajorOk.Value;
            }
        }

        public bool IsProtocolVersionMinorOk
        {
            get
            {
                if (!myIsProtocolVersionMinorOk.HasValue)
                {
                    try
                    {
                        // This mirrors the major check. A firmware reporting minor version 1 gives
                        // false here, even when its major version is 13.
                        myIsProtocolVersionMinorOk = GetFirmwareInfo().ProtocolVersionMinor == myProtocolVersionMinor;
                    }
                    catch
                    {
                        myIsProtocolVersionMinorOk = false;
                    }
                }
                return myIsProtocolVersionMinorOk.Value;
            }
        }

        /// <summary>
        /// This single static instance is the request payload for the parameterless get commands,
        /// and it is shared by every call and every instance.
        /// </summary>
        private static readonly ICommandParameters emptyParameters = new EmptyParameters();
        /// <summary>
        /// Serializes the methods that lock on it. Monitor locks are reentrant, so a call made back
        /// into this class on the same thread while the lock is held does not block.
        /// </summary>
        private object commandLock = new object();

        /// <summary>
        /// Creates the read handler and the file reader and writer bound to this instance, then
        /// hooks the queue's incoming messages and the handler's events. From this point,
        /// unrequested messages are dispatched through CommandQueueMessageReceived.
        /// </summary>
        public R1Commands(CommandQueue commandQueue) : base(commandQueue, typeof(ErrorCode))
        {
            readFileHandler = new ReadFileHandler();
            this.fileReader = new FileReader(this);
            this.fileWriter = new FileWriter(this);
            commandQueue.MessageReceived += CommandQueueMessageReceived;
            readFileHandler.FileReceived += ReadFileHandlerFileReceived;
            readFileHandler.ReadFileProgress += ReadFileHandlerReadFileProgress;
        }       

        public void Initialize()
        {
            // Sends the Initialize command with a null payload.
            SendSyncedCommand((ushort)R1CommandId.Initialize, null, timeout);
        }

        public void SetAckInterval(ushort interval)
        {
            SetAckIntervalParameters parameters = new SetAckIntervalParameters(interval);
            SendSyncedCommand((ushort)R1CommandId.SetAckInterval, parameters, timeout);
        }

        /// <summary>
        /// GetParameters sends the command and decodes the reply into GetFirmwareInfoParameters,
        /// whose fields are copied into a new FirmwareInfo. Each call is a fresh device round trip.
        /// </summary>
        public FirmwareInfo GetFirmwareInfo()
        {
            GetFirmwareInfoParameters parameters = GetParameters<GetFirmwareInfoParameters>((ushort)R1CommandId.GetFirmwareInfo, emptyParameters, timeout);
            return new FirmwareInfo(parameters.ProtocolVersionMajor, parameters.ProtocolVersionMinor, parameters.FirmwareVersionMajor, parameters.FirmwareVersionMinor, parameters.FirmwareVersionBuild, parameters.FirmwareName);
        }

        public ProductionInfo GetProductionInfo()
        {
            // Same pattern as GetFirmwareInfo: an empty request, and the decoded production
            // status, adjustment data and PCB revisions are copied into a ProductionInfo.
            GetProductionInfoParameters parameters = GetParameters<GetProductionInfoParameters>((ushort)R1CommandId.GetProductionInfo, emptyParameters, timeout);
            return new ProductionInfo(parameters.Status, parameters.AdjustmentCrc, parameters.AdjustmentTime, parameters.MainPcbRevMajor, parameters.MainPcbRevMinor, parameters.SensorPcbRevMajor, parameters.SensorPcbRevMinor, parameters.HvPcbRevMajor, parameters.HvPcbRevMinor);
        }

        public Identity GetIdentity()
        {
            lock (commandLock)
            {
                GetIdentityParameters parameters = GetParameters<GetIdentityParameters>((ushort)R1CommandId.GetIdentity, emptyParameters, timeout);
                return new Identity(parameters.SerialNumber, parameters.DeviceName);
            }
        }

        public Status GetStatus()
        {
            lock (commandLock)
            {
                // The reply is decoded into StatusParameters, and only its Status value is
                // returned.
                StatusParameters parameters = GetParameters<StatusParameters>((ushort)R1CommandId.GetStatus, emptyParameters, timeout);
                return parameters.Status;
            }
        }

        /// <summary>
        /// The flags are sent as one uint bitmask, for example Diode | Gm = 3. Report messages that
        /// then arrive are decoded in CommandQueueMessageReceived and raised as the matching
        /// events.
        /// </summary>
        public void EnableReport(ReportFlags reports)
        {
            lock (commandLock)
            {
                ReportFlagsParameters parameters = new ReportFlagsParameters(reports);
                SendSyncedCommand((ushort)R1CommandId.EnableReport, parameters, timeout);
            }
        }

        /// <summary>
        /// Uses the same payload shape as EnableReport, with only the command id changed.
        /// </summary>
        public void DisableReport(ReportFlags reports)
        {
            lock (commandLock)
            {
                ReportFlagsParameters parameters = new ReportFlagsParameters(reports);
                SendSyncedCommand((ushort)R1CommandId.DisableReport, parameters, timeout);
            }
        }

        public void EnterBootLoader()
        {
            lock (commandLock)
            {
                // Sends the EnterBootLoader command with a null payload.
                SendSyncedCommand((ushort)R1CommandId.EnterBootLoader, null, timeout);
            }
        }

        public void Reboot()
        {
            lock (commandLock)
            {
                SendSyncedCommand((ushort)R1CommandId.Reboot, null, timeout);
            }
        }

        public void ShutDown()
        {
            lock (commandLock)
            {
                SendSyncedCommand((ushort)R1CommandId.ShutDown, null, timeout);
            }
        }

        public void SetSerialNumber(uint serialNumber)
        {
            lock (commandLock)
            {
                // The serial number is the whole payload.
                SerialNumberParameters parameters = new SerialNumberParameters(serialNumber);
                SendSyncedCommand((ushort)R1CommandId.SetSerialNumber, parameters, timeout);
            }
        }

        public void SetHardwareRevisions(ushort mainPcbRevMajor, ushort mainPcbRevMinor, ushort sensorPcbRevMajor, ushort sensorPcbRevMinor, ushort hvPcbRevMajor, ushort hvPcbRevMinor)
        {
            lock (commandLock)
            {
                SetHardwareRevisionsParameters parameters = new SetHardwareRevisionsParameters(mainPcbRevMajor, mainPcbRevMinor, sensorPcbRevMajor, sensorPcbRevMinor, hvPcbRevMajor, hvPcbRevMinor);
                SendSyncedCommand((ushort)R1CommandId.SetHardwareRevisions, parameters, timeout);
            }
        }

        public void SetDeviceName(string deviceName)
        {
            lock (commandLock)
            {
                SetDeviceNameParameters parameters = new SetDeviceNameParameters(deviceName);
                SendSyncedCommand((ushort)R1CommandId.SetDeviceName, parameters, timeout);
            }
        }

        /// <summary>
        /// The value is passed to SetDateTimeParameters as given. This method does no time zone
        /// conversion, so the caller must supply UTC.
        /// </summary>
        public void SetDateTimeUtc(DateTime dateTimeUtc)
        {
            lock (commandLock)
            {
                SetDateTimeParameters parameters = new SetDateTimeParameters(dateTimeUtc);
                SendSyncedCommand((ushort)R1CommandId.SetDateTime, parameters, timeout);
            }
        }

        public DateTime GetDateTimeUtc()
        {
            lock (commandLock)
            {
                GetDateTimeResponseParameters parameters = GetParameters<GetDateTimeResponseParameters>((ushort)R1CommandId.GetDateTime, null, timeout);
                // The device returns the time as a uint, and DateTimeHelper.UInt32ToDateTime turns
                // it into a DateTime.
                return DateTimeHelper.UInt32ToDateTime(parameters.DateTime);
            }
        }       

        /// <summary>
        /// Reads one float setting, then checks that the reply echoes the requested group and id
        /// before returning the value.
        /// </summary>
        public float GetSetting(SettingGroup group, ushort id)
        {
            lock (commandLock)
            {
                GetSettingParameters parameters = new GetSettingParameters(group, id);
                GetSettingResponseParameters response = GetParameters<GetSettingResponseParameters>((ushort)R1CommandId.GetSetting, parameters, timeout);
                // A reply for another setting is rejected rather than returned. For example, a
                // request for (User, 5) answered with (User, 6) throws CommandException.
                if (response.Group != group || response.Id != id)
                {
                    throw new CommandException($"The received setting was not the requested one.");
                }
                return response.Data;
            }
        }

        public void SetSetting(SettingGroup group, ushort id, float data)
        {
            lock (commandLock)
            {
                // Group, id and float value go out in one command, and no reply value is checked.
                SetSettingParameters parameters = new SetSettingParameters(group, id, data);
                SendSyncedCommand((ushort)R1CommandId.SetSetting, parameters, timeout);
            }
        }

        public void StoreSettings(SettingGroup group)
        {
            lock (commandLock)
            {
                // Takes a whole SettingGroup rather than a single setting id.
                StoreSettingsParameters parameters = new StoreSettingsParameters(group);
                SendSyncedCommand((ushort)R1CommandId.StoreSettings, parameters, timeout);
            }
        }

        public void PressButton(ButtonId id, ButtonPressType type)
        {
            lock (commandLock)
            {
                PressButtonParameters parameters = new PressButtonParameters(id, type);
                SendSyncedCommand((ushort)R1CommandId.PressButton, parameters, timeout);
            }
        }

        /// <summary>
        /// The lock is held for the whole transfer inside fileReader, so other locked commands wait
        /// until the file is read or the read fails. arg1 and arg2 default to 0.
        /// </summary>
        public byte[] ReadFile(ushort fileId, uint arg1 = 0, uint arg2 = 0)
        {
            lock (commandLock)
            {
                return fileReader.ReadFile(fileId, arg1, arg2);
            }
        }

        /// <summary>
        /// Only sends the request. The device's ReadFile, ReadFileData and ReadFileEnd messages
        /// then reach readFileHandler through CommandQueueMessageReceived.
        /// </summary>
        public void ReadFileCommand(ushort fileId, uint arg1 = 0, uint arg2 = 0)
        {
            lock (commandLock)
            {
                ReadFileParameters parameters = new ReadFileParameters(fileId, arg1, arg2);
                SendSyncedCommand((ushort)R1CommandId.ReadFile, parameters, timeout);                
            }
        }

        public void WriteFile(ushort fileId, byte[] data)
        {
            lock (commandLock)
            {
                // As with ReadFile, commandLock stays held until fileWriter finishes the whole
                // write.
                fileWriter.WriteFile(fileId, data);
            }
        }

        /// <summary>
        /// WriteFileBegin, WriteFileData and WriteFileEnd each send one write step: the total
        /// length, a chunk at an index, and the final CRC32.
        /// </summary>
        public void WriteFileBegin(ushort fileId, uint length)
        {
            lock (commandLock)
            {
                WriteFileBeginParameters parameters = new WriteFileBeginParameters(fileId, length);
                SendSyncedCommand((ushort)R1CommandId.WriteFileBegin, parameters, timeout);
            }
        }

        public void WriteFileData(ushort fileId, uint index, byte[] data)
        {
            lock (commandLock)
            {
                WriteFileDataParameters parameters = new WriteFileDataParameters(fileId, index, data);
                SendSyncedCommand((ushort)R1CommandId.WriteFileData, parameters, timeout);
            }
        }

        public void WriteFileEnd(ushort fileId, uint crc32)
        {
            lock (commandLock)
            {
                WriteFileEndParameters parameters = new WriteFileEndParameters(fileId, crc32);
                SendSyncedCommand((ushort)R1CommandId.WriteFileEnd, parameters, timeout);
            }
        }
       
        public void ResetHistory()
        {
            lock (commandLock)
            {
                SendSyncedCommand((ushort)R1CommandId.ResetHistory, null, timeout);
            }
        }

        public void StoreMeasurement()
        {
            lock (commandLock)
            {
                SendSyncedCommand((ushort)R1CommandId.StoreMeasurement, null, timeout);
            }
        }

        private void ReadFileHandlerFileReceived(object sender, FileReceivedEventArgs e)
        {
            // With no subscribers, the null-conditional call does nothing.
            FileReceived?.Invoke(this, e);
        }

        private void ReadFileHandlerReadFileProgress(object sender, FileProgressEventArgs e)
        {
            ReadFileProgress?.Invoke(this, e);
        }

        /// <summary>
        /// Dispatches every message the queue raises. The key picks the parameter type to decode
        /// and the event to raise.
        /// </summary>
        private void CommandQueueMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Built once before the switch so each case can decode its own payload from it. It is
            // built even for keys that have no case.
            PelnorenEventMessage message = new PelnorenEventMessage(e.Message);
            // Any key, whether defined in R1CommandId or not, is cast. With no default branch, a
            // key without a case is ignored here without error.
            switch ((R1CommandId)e.Message.Key)
            {
                case R1CommandId.DebugMessage:
                    DebugMessage debugMessageParameters = new DebugMessage();
                    message.GetParameters(debugMessageParameters);
                    // Only the decoded text is passed on, not the parameter object.
                    DebugMessageReceived?.Invoke(this, debugMessageParameters.Text);
                    break;
                case R1CommandId.DiodeReport:
                    DiodeReportParameters diodeReportParameters = new DiodeReportParameters();
                    message.GetParameters(diodeReportParameters);
                    DiodeReportReceived?.Invoke(this, diodeReportParameters.Report);
                    break;
                case R1CommandId.GmReport:
                    GmReportParameters gmReportParameters = new GmReportParameters();
                    message.GetParameters(gmReportParameters);
                    GmReportReceived?.Invoke(this, gmReportParameters.Report);
                    break;
                case R1CommandId.MeasurementReport:
                    MeasurementReportParameters measurementReportParameters = new MeasurementReportParameters();
                    message.GetParameters(measurementReportParameters);
                    // Unlike most reports, the whole parameters object is raised rather than a
                    // Report property.
                    MeasurementReportReceived?.Invoke(this, measurementReportParameters);
                    break;
                case R1CommandId.MeasurementValueReport:
                    MeasurementValueReportParameters measurementValueReportParameters = new MeasurementValueReportParameters();
                    message.GetParameters(measurementValueReportParameters);
                    MeasurementValueReportReceived?.Invoke(this, measurementValueReportParameters);
                    break;
                case R1CommandId.AdjustmentReport:
                    AdjustmentReportParameters adjustmentReportParameters = new AdjustmentReportParameters();
                    message.GetParameters(adjustmentReportParameters);
                    AdjustmentReportReceived?.Invoke(this, adjustmentReportParameters.Report);
                    break;
                case R1CommandId.BarReport:
                    BarReportParameters barReportParameters = new BarReportParameters();
                    message.GetParameters(barReportParameters);
                    BarReportReceived?.Invoke(this, barReportParameters.Report);
                    break;
                case R1CommandId.CfPreviewReport:
                    CfPreviewReportParameters cfPreviewReportParameters = new CfPreviewReportParameters();
                    message.GetParameters(cfPreviewReportParameters);
                    CfPreviewReportReceived?.Invoke(this, cfPreviewReportParameters);
                    break;
                case R1CommandId.ReadFile:
                    ReadFileResponseParameters readFileParameters = new ReadFileResponseParameters();
                    message.GetParameters(readFileParameters);
                    // On this side, the ReadFile key is the device's start-of-file message.
                    // FileLength is null when the device sent the all-ones length.
                    readFileHandler.OnStartOfFile(readFileParameters.FileLength);
                    break;
                case R1CommandId.ReadFileData:
                    // The data and end messages go to the handler as the raw Message, not through
                    // the PelnorenEventMessage wrapper.
                    readFileHandler.OnFileData(e.Message);
                    break;
                case R1CommandId.ReadFileEnd:
                    readFileHandler.OnEndOfFile(e.Message);
                    break;
                case R1CommandId.LidChanged:
                    LidChangedParameters lidChangedParameters = new LidChangedParameters();
                    message.GetParameters(lidChangedParameters);
                    LidChanged?.Invoke(this, lidChangedParameters.LidType);
                    break;
                case R1CommandId.SettingChanged:
                    SettingChangedParameters settingChangedParameters = new SettingChangedParameters();
                    message.GetParameters(settingChangedParameters);
                    SettingChanged?.Invoke(this, settingChangedParameters);
                    break;
                case R1CommandId.ButtonEvent:
                    ButtonEventParameters buttonParameters = new ButtonEventParameters();
                    message.GetParameters(buttonParameters);
                    ButtonEventReceived?.Invoke(this, buttonParameters.ButtonId);
                    break;
            }
        }
    }
}
