namespace Seldanor.View.GUI.Properties {
    
    
    /// <summary>
    ///   The program's settings (Settings.settings). User-scoped values are stored per user in
    ///   user.config; application-scoped ones are read from the program's .config file. The
    ///   domain reads several of them by name through SettingsBase.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>Set once the settings of an older version have been taken over (Startup).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HasUpgradedSettings {
            get {
                return ((bool)(this["HasUpgradedSettings"]));
            }
            set {
                this["HasUpgradedSettings"] = value;
            }
        }
        
        /// <summary>Key of SettingsViewModel.Languages; empty picks the system language (Startup).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Language {
            get {
                return ((string)(this["Language"]));
            }
            set {
                this["Language"] = value;
            }
        }
        
        /// <summary>Switched by -testmode:on/off on the command line (App).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TestMode {
            get {
                return ((bool)(this["TestMode"]));
            }
            set {
                this["TestMode"] = value;
            }
        }
        
        /// <summary>Keys of the custom Excel export columns, ';'-separated (CustomExportFormatViewModel).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ColumnsToExport {
            get {
                return ((string)(this["ColumnsToExport"]));
            }
            set {
                this["ColumnsToExport"] = value;
            }
        }
        
        /// <summary>Labels of those columns, same order.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ColumnsToExportLabels {
            get {
                return ((string)(this["ColumnsToExportLabels"]));
            }
            set {
                this["ColumnsToExportLabels"] = value;
            }
        }
        
        /// <summary>UnitsExcelExport as int; 2 is UnitsInColumns (0, NoSelected, is no choice).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int UnitsExcelExport {
            get {
                return ((int)(this["UnitsExcelExport"]));
            }
            set {
                this["UnitsExcelExport"] = value;
            }
        }
        
        /// <summary>Instrument picked last; the domain auto-connects to it (InstrumentsViewModel, ConnectionsHandler).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastSelectedDeviceName {
            get {
                return ((string)(this["LastSelectedDeviceName"]));
            }
            set {
                this["LastSelectedDeviceName"] = value;
            }
        }
        
        /// <summary>Pre-fills the connect-by-IP dialog (InstrumentsViewModel).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastEnteredConnectionIp {
            get {
                return ((string)(this["LastEnteredConnectionIp"]));
            }
            set {
                this["LastEnteredConnectionIp"] = value;
            }
        }
        
        /// <summary>Paired Bluetooth base unit (BluetoothSettings).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BluetoothBaseUnitAddr {
            get {
                return ((string)(this["BluetoothBaseUnitAddr"]));
            }
            set {
                this["BluetoothBaseUnitAddr"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string BluetoothBaseUnitName {
            get {
                return ((string)(this["BluetoothBaseUnitName"]));
            }
            set {
                this["BluetoothBaseUnitName"] = value;
            }
        }
        
        /// <summary>Set by the domain after a manual connect by IP (ConnectionsHandler).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoConnectIp {
            get {
                return ((bool)(this["AutoConnectIp"]));
            }
            set {
                this["AutoConnectIp"] = value;
            }
        }
        
        /// <summary>Address of that connect.</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastManualConnectionIp {
            get {
                return ((string)(this["LastManualConnectionIp"]));
            }
            set {
                this["LastManualConnectionIp"] = value;
            }
        }
        
        /// <summary>Excel export (SpreadsheetController).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool KeepSelectedCellInExcel {
            get {
                return ((bool)(this["KeepSelectedCellInExcel"]));
            }
            set {
                this["KeepSelectedCellInExcel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OverwriteOnAutoExport {
            get {
                return ((bool)(this["OverwriteOnAutoExport"]));
            }
            set {
                this["OverwriteOnAutoExport"] = value;
            }
        }
        
        /// <summary>Placement of the main window (WindowsStateKeeper).</summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WindowBounds {
            get {
                return ((string)(this["WindowBounds"]));
            }
            set {
                this["WindowBounds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool WindowMaximized {
            get {
                return ((bool)(this["WindowMaximized"]));
            }
            set {
                this["WindowMaximized"] = value;
            }
        }
        
        /// <summary>true leaves X2 base units out of the search (ConnectionsHandler).</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableX2 {
            get {
                return ((bool)(this["DisableX2"]));
            }
        }
        
        /// <summary>Waits when reading waveforms from an R1 (R1Controller).</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int InitialDelayForFetchingWaveformPartInMs {
            get {
                return ((int)(this["InitialDelayForFetchingWaveformPartInMs"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int DelayBetweenFetchingWaveformPartsInMs {
            get {
                return ((int)(this["DelayBetweenFetchingWaveformPartsInMs"]));
            }
        }
    }
}
