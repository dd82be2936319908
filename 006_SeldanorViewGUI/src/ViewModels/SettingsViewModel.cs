using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Seldanor.View.Domain;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.GUI.Properties;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.Language;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace Seldanor.View.GUI.ViewModels
{
    /// <summary>
    /// View model of the settings dialog: the program settings of the general tab, the settings of
    /// the probe of the active session's instrument and its field calibration. The general settings
    /// are edited in Settings.Default; the dialog reloads them when it closes, so only what Save
    /// stored is kept.
    /// </summary>
    public sealed class SettingsViewModel : ViewModelBase, IDisposable
    {
        private ProbeSettings probeSettings;
        private bool probeSettingsChanged;
        private bool dirty;
        private bool selectInstrumentSettings;
        private object selectedTabItem;
        private CalibrationFactorViewModel calibrationFactorVm;

        /// <summary>
        /// Key: the value stored in the Language setting. Value: the name of its UI culture.
        /// </summary>
        public static Dictionary<string, string> Languages { get; } = new Dictionary<string, string>
        {
            { "English", "en" }
        };

        public event Action ProbeConnectedAndReady;
        public event Action SettingsSaved;

        /// <summary>
        /// Raised when a changed choice setting could not be stored in the instrument; the old value
        /// is given back to the control.
        /// </summary>
        public event Action<KeyAndName, string> EnumSettingCanceled;

        public SettingsViewModel(IDomain domain, ExcelExportFormatSelectionHelper excelExportFormatSelection)
        {
            ExcelExportFormatSelection = excelExportFormatSelection;
            InstrumentController = domain.InstrumentController;

            SaveCommand = new RelayCommand(param => Save(), param => Dirty);
            // The settings views report their changes as a change of ProbeSettings.
            PropertyChanged += OnOwnPropertyChanged;
            ExcelExportFormatSelection.PropertyChanged += ExcelExportFormatSelectionOnPropertyChanged;

            if (InstrumentController == null)
            {
                return;
            }

            probeSettings = ReadProbeSettings();
            InstrumentController.PropertyChanged += InstrumentControllerOnPropertyChanged;
            if (InstrumentController.IsSupportingFieldCalibration)
            {
                CalibrationFactorVm = new CalibrationFactorViewModel(this);
            }
        }

        public IInstrumentController InstrumentController { get; }

        public ExcelExportFormatSelectionHelper ExcelExportFormatSelection { get; }

        public ProbeSettings ProbeSettings => probeSettings;

        /// <summary>
        /// The probe settings tab is shown only while there are settings to show.
        /// </summary>
        public bool HasProbeSettings => probeSettings != null && probeSettings.Items.Count > 0;

        public bool HasCalibrationFactors => CalibrationFactorVm != null;

        /// <summary>
        /// The setting shown by the settings control named by its key.
        /// </summary>
        public KeyAndName this[string key]
        {
            get { return probeSettings?.Items.FirstOrDefault(it => it.Key == key); }
        }

        public string Language
        {
            get => Settings.Default.Language;
            set
            {
                Settings.Default.Language = value;
                Dirty = true;
            }
        }

        public bool OverwriteOnAutoExport
        {
            get => Settings.Default.OverwriteOnAutoExport;
            set => Settings.Default.OverwriteOnAutoExport = value;
        }

        public bool KeepSelectedCellInExcel
        {
            get => Settings.Default.KeepSelectedCellInExcel;
            set => Settings.Default.KeepSelectedCellInExcel = value;
        }

        public bool Dirty
        {
            get => dirty;
            set
            {
                dirty = value;
                OnPropertyChanged("Dirty");
            }
        }

        /// <summary>
        /// Set when a probe became ready while the dialog is open, so its tab is selected once
        /// shown.
        /// </summary>
        public bool SelectInstrumentSettings
        {
            get => selectInstrumentSettings;
            set
            {
                selectInstrumentSettings = value;
                OnPropertyChanged("SelectInstrumentSettings");
            }
        }

        public object SelectedTabItem
        {
            get => selectedTabItem;
            set
            {
                selectedTabItem = value;
                OnPropertyChanged("SelectedTabItem");
            }
        }

        public CalibrationFactorViewModel CalibrationFactorVm
        {
            get => calibrationFactorVm;
            private set
            {
                calibrationFactorVm = value;
                OnPropertyChanged("CalibrationFactorVm");
                OnPropertyChanged("HasCalibrationFactors");
            }
        }

        public ICommand SaveCommand { get; }

        /// <summary>
        /// A user.config that cannot be read would make every access to the settings throw; it is
        /// deleted, so the program starts with the default settings.
        /// </summary>
        public static void DeleteCorruptedUserConfigFile()
        {
            try
            {
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            }
            catch (ConfigurationErrorsException exception)
            {
                var fileName = exception.Filename ?? (exception.InnerException as ConfigurationErrorsException)?.Filename;
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
        }

        /// <summary>
        /// Called by a choice setting control, on a pool thread, after its value changed. Settings
        /// the instrument needs at once (units) are stored in it now; if that fails the old value is
        /// put back.
        /// </summary>
        public void OnEnumSettingChanged(Domain.InstrumentCommunication.EnumSetting setting, string oldValue)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("ProbeSettings"));
            if (!setting.SaveRequired)
            {
                return;
            }

            try
            {
                InstrumentController.SetProbeSettings(probeSettings);
            }
            catch (Exception exception)
            {
                RsVLogger.Log(exception.Message, exception);
                setting.Value = oldValue;
                Application.Current.Dispatcher.BeginInvoke(new Action(() => EnumSettingCanceled?.Invoke(setting, oldValue)));
            }
        }

        private void OnOwnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ProbeSettings")
            {
                return;
            }

            probeSettingsChanged = true;
            Dirty = true;
        }

        private void ExcelExportFormatSelectionOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dirty = true;
        }

        private ProbeSettings ReadProbeSettings()
        {
            try
            {
                return InstrumentController.GetProbeSettings();
            }
            catch (Exception exception)
            {
                // A base unit without a ready sensor has no settings to read.
                RsVLogger.Log(exception.Message, exception);
                return null;
            }
        }

        /// <summary>
        /// A probe that becomes ready brings its settings; a probe that goes takes them away. The
        /// settings being edited are kept while a probe stays ready.
        /// </summary>
        private void InstrumentControllerOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ProbeStatus")
            {
                return;
            }

            if (!InstrumentController.ProbeStatus.Any(it => it.State == ProbeStatus.ProbeState.Ready))
            {
                probeSettings = null;
                probeSettingsChanged = false;
                OnPropertyChanged("HasProbeSettings");
                return;
            }

            if (probeSettings != null)
            {
                return;
            }

            probeSettings = ReadProbeSettings();
            OnPropertyChanged("HasProbeSettings");
            if (probeSettings == null)
            {
                return;
            }

            SelectInstrumentSettings = true;
            ProbeConnectedAndReady?.Invoke();
        }

        private void Save()
        {
            try
            {
                if (probeSettingsChanged && probeSettings != null)
                {
                    InstrumentController.SetProbeSettings(probeSettings);
                }

                Settings.Default.Save();
                Dirty = false;
                SettingsSaved?.Invoke();
            }
            catch (Exception exception)
            {
                RsVLogger.Log(exception.Message, exception);
                DialogManager.ShowCustomMessageBox(Strings.SettingsDialog_ErrorMessage, MessageBoxButtons.OK);
            }
        }

        public void Dispose()
        {
            PropertyChanged -= OnOwnPropertyChanged;
            ExcelExportFormatSelection.PropertyChanged -= ExcelExportFormatSelectionOnPropertyChanged;
            if (InstrumentController != null)
            {
                InstrumentController.PropertyChanged -= InstrumentControllerOnPropertyChanged;
            }
        }
    }
}
