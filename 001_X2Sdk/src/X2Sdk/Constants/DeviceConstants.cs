/*
 * Holds the constants shared across the SDK: sensor keys, measurement quantity keys, and the
 * virtual file paths through which BaseUnit, Sensor and SurveySensor read and write device data
 * over an ISdkConnection. Sensor keys are compared against Sensor.Key, and several path constants
 * are format templates or regex patterns rather than literal paths.
 */
namespace X2Sdk.Constants
{
    public class InterfaceGeneration
    {
        public const int CurrentGeneration = 4;
        public const int OldestCompatibleGeneration = 3;
    }

    /// <summary>
    /// Sensor keys as reported in sensor state files. BaseUnit ignores state updates for any key
    /// other than KeyMas that ends with KeyMas, so KeyRfMas and KeyMamMas never become Sensor
    /// objects, and any new key ending in "Mas" would be ignored the same way.
    /// </summary>
    public class DeviceConstants
    {
        public const string KeyMas = "Mas";
        public const string KeyRf = "Rf";
        public const string KeyRfMas = "RfMas";
        public const string KeyMam = "Mam";
        public const string KeyMamMas = "MamMas";
        public const string KeyCt = "Ct";
        public const string KeyLight = "Light";
        /// <summary>
        /// BaseUnit creates a SurveySensor instead of a plain Sensor only for this key, and its
        /// survey methods look the sensor up by it.
        /// </summary>
        public const string KeySurvey = "Survey";
        public const string KeyBaseUnit = "BaseUnit";
        public const string KeyDent = "Dent";
        public const string KeyVolt = "Volt";
    }

    /// <summary>
    /// Measurement quantity keys. Several values differ from their field names: KeyTime holds
    /// "ExposureTime", KeyMa holds "TubeCurrent" and KeyMas holds "TubeMas". KeyMas here is not the
    /// same string as DeviceConstants.KeyMas, so compare against the value, not the field name.
    /// </summary>
    public class MeasurementConstants
    {
        public const string KeyDose = "Dose";
        public const string KeyDoseRate = "DoseRate";
        public const string KeyDoseRatePeak = "DoseRatePeak";
        public const string KeyDosePerPulse = "DosePerPulse";
        public const string KeyDoseLengthProduct = "DoseLengthProduct";
        public const string KeyPulses = "Pulses";
        public const string KeyPulseRate = "PulseRate";
        public const string KeyTime = "ExposureTime";
        public const string KeyKvp = "Kvp";
        public const string KeyHvl = "Hvl";
        public const string KeyTf = "Tf";
        public const string KeyMa = "TubeCurrent";
        public const string KeyMas = "TubeMas";
        public const string KeyMasPerPulse = "TubeMasPerPulse";
        public const string KeyLuminance = "Luminance";
        public const string KeyIlluminance = "Illuminance";
    }

    /// <summary>
    /// Virtual file paths on the base unit. Entries containing {0} and {1} are string.Format
    /// templates filled with a sensor key, session id, measurement id or action key; for example,
    /// PanelLayoutAllVirtualFileName with "Rf" becomes "/layouts/Rf/All.xml". BaseUnit also uses
    /// several of these paths as regular expression keys when routing pushed files, and in that use
    /// a dot matches any character.
    /// </summary>
    public class VirtualFilesConstants
    {
        internal const string BuUpdateCheckVirtualFileName = "/update/check.xml";
        internal const string BuUpdateFileName = "/file/mnt/sdcard/update.zip";
        internal const string BaseUnitSettingsVirtualFileName = "/settings/baseunitsettings.xml";
        public const string ProbeSettingsVirtualFileName = "/settings/probesettings.xml";
        internal const string BuVersionVirtualFileName = "/version/buversion.xml";
        public const string MeasurementEventVirtualFileName = "/measurement/measurement.xml";
        internal const string LiveValueVirtualFileName = "/measurement/livevalue.xml";
        internal const string MeasurementSessionListVirtualFileName = "/sessions/list.xml";
        internal const string SurveyModeFileName = "/settings/surveymode.xml";
        internal const string SurveyScaleFileName = "/measurement/surveyscale.xml";
        public const string MeasurementSessionVirtualFileName = "/sessions/{0}/list.xml";
        public const string SessionMeasurementVirtualFileName = "/sessions/{0}/{1}.xml";
        internal const string PanelLayoutVirtualFileName = "/layouts/{0}/{1}.xml";
        internal const string PanelLayoutAllVirtualFileName = "/layouts/{0}/All.xml";
        internal const string ActionsVirtualFileName = "/actions/{0}.xml";
        /// <summary>
        /// Written with an empty payload to trigger an action; {0} is the sensor key, {1} is the
        /// action key, and there is no extension.
        /// </summary>
        internal const string ActionVirtualFileName = "/actions/{0}/{1}";
        /// <summary>
        /// A regex, not a path: group 1 captures the sensor key, so "/actions/Survey.xml" yields
        /// "Survey". Keep it in step with the "/actions/{0}.xml" layout of ActionsVirtualFileName.
        /// </summary>
        internal const string ActionsVirtualFileNameRegex = "/actions/(.*).xml";
        public const string ProbeStateVirtualFileName = "/probestate/probestate.xml";
        internal const string CrashLogsVirtualFileName = "/logs/logs.zip";
        internal const string LogcatVirtualFileName = "/logs/logcat.txt";
        internal const string IdentityFileName = "/meta/BaseUnit/identity.xml";
        internal const string FirmwareFileName = "/meta/BaseUnit/firmware.xml";
        internal const string IconsFileName = "/icons/{0}.png";
        public const string MetaListVirtualFileName = "/meta/list.xml";
        public const string StoreMeasurementFileName = "/measurement/store";
        public const string ScreenShotFileName = "/screenshot.png";
        public const string RemoteFileName = "/remote.xml";
    }
}
