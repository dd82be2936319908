namespace Seldanor.View.Domain.InstrumentCommunication
{
    /// <summary>
    /// Virtual file paths on the base unit. Paths with {0} and {1} are format strings that expect a
    /// probe, session or layout key.
    /// </summary>
    public static class X2Constants
    {
        /// <summary>
        /// Files read when the unit is online; the middle entry is the base unit apk metadata.
        /// </summary>
        public static string[] MetaFilesForOnline = 
        {
            "/meta/BaseUnit/identity.xml",
            ApkInfoBaseUnitVirtualFileName,
            "/meta/BaseUnit/firmware.xml"
        };

        /// <summary>
        /// Version details of base unit BUB (Bus Unit Battery) unit file and update
        /// </summary>
        public const string BuUpdateCheckVirtualFileName = "/update/check.xml";
        
        /// <summary>
        /// Key for dose rate value
        /// </summary>
        public const string KeyDoseRate = "Dose rate";

        /// <summary>
        /// Key for dose rate peak value
        /// </summary>
        public const string KeyDoseRatePeak = "Peak dose rate";

        /// <summary>
        /// Key for milliampere value
        /// </summary>
        public const string KeymA = "mA";

        /// <summary>
        /// Name used by the device when a new firmware update is written to the device
        /// With this name the device recognise the file to be a new firmware and it restarts into probe update mode on next boot.
        /// </summary>
        public const string BuUpdateFileName = "/file/mnt/sdcard/update.zip";

        /// <summary>
        /// Base unit settings virtual file name
        /// </summary>
        public const string BaseUnitSettingsVirtualFileName = "/settings/baseunitsettings.xml";

        /// <summary>
        /// Probes settings virtual file name
        /// </summary>
        public const string ProbeSettingsVirtualFileName = "/settings/probesettings.xml";

        /// <summary>
        /// Base unit version file name. 
        /// </summary>
        public const string BuVersionVirtualFileName = "/version/buversion.xml";

        /// <summary>
        /// Active Measurement event file name
        /// </summary>
        public const string MeasurementEventVirtualFileName = "/measurement/measurement.xml";
       
        /// <summary>
        /// Session list file name
        /// </summary>
        public const string MeasurementSessionListVirtualFileName = "/sessions/list.xml";
        
        /// <summary>
        /// Session measurement list file name
        /// </summary>
        public const string MeasurementSessionVirtualFileName = "/sessions/{0}/list.xml";

        /// <summary>
        /// Session measurement report file name
        /// </summary>
        public const string SessionMeasurementVirtualFileName = "/sessions/{0}/{1}.xml";
        
        /// <summary>
        /// Panel/tiled layout file name
        /// </summary>
        public const string PanelLayoutVirtualFileName = "/layouts/{0}/{1}.xml";
        
        /// <summary>
        /// Saved state of probe(s) file name
        /// </summary>
        public const string ProbeStateVirtualFileName = "/probestate/probestate.xml";
        
        /// <summary>
        /// Base unit logs file ip address, OS version and application error in a single file
        /// </summary>
        public const string CrashLogsVirtualFileName = "/logs/logs.zip";
        
        /// <summary>
        /// Base unit log cat file
        /// </summary>
        public const string LogcatVirtualFileName = "/logs/logcat.txt";
        
        /// <summary>
        /// Base unit meta data
        /// </summary>
        public const string MetaListVirtualFileName = "/meta/list.xml";
        
        /// <summary>
        /// Virtual file with a randomly made up file name that has the .xxd file /file/measurement/store 
        /// virtually attached to it
        /// </summary>
        public const string StoreMeasurementFileName = "/measurement/store";

        /// <summary>
        /// Probe/File details file URL
        /// </summary>
        public const string MetaInfoVirtualFileName = "/meta/{0}/{1}";

        /// <summary>
        /// Probe images Png file URL
        /// </summary>
        public const string IconPngVirtualFileName = "/icons/{0}.png";

        /// <summary>
        /// Probe's identity information file 
        /// </summary>
        public const string IdentityVirtualFileName = "/meta/{0}/identity.xml";

        /// <summary>
        /// Probe's firmware information file
        /// </summary>
        public const string FirmwareVirtualFileName = "/meta/{0}/firmware.xml";

        /// <summary>
        /// Android Application Package file 
        /// </summary>
        public const string ApkInfoVirtualFileName = "/meta/{0}/apk.xml";

        /// <summary>
        /// Base unit application version file
        /// </summary>
        public const string ApkInfoBaseUnitVirtualFileName = "/meta/BaseUnit/apk.xml";

        /// <summary>
        /// Adjustment date file
        /// </summary>
        public const string AdjustmentVirtualFileName = "/meta/{0}/adjustment.xml";

        /// <summary>
        /// MAS application package file
        /// </summary>
        public const string MasApkVirtualFileName = "/mas/apk";

        /// <summary>
        /// MAS firmware file
        /// </summary>
        public const string MasFirmwareVirtualFileName = "/mas/firmware";

        /// <summary>
        /// Command to restart base unit to firmware update mode
        /// </summary>
        public const string CommandRestartVirtualFileName = "/command/set_x2_restart please";

        /// <summary>
        /// File URL to wipe out settings and backups
        /// </summary>
        public const string WipeVirtualFileName = "/update/wipe";

        /// <summary>
        /// Start of the display id of a base unit
        /// </summary>
        public static string X2BaseUnitDisplayIdStart = "X2 Base Unit";
    }
}
