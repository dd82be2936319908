/*
 * Drives a field-calibration dialog in which the user tunes two calibration factors, GM and SS, on
 * sliders limited to 0.8–1.2, previews the instrument's resulting readings, and then saves or
 * resets the factors. All instrument access goes through the InstrumentController of the
 * SettingsViewModel given to the constructor. Continue starts a preview on the instrument and sets
 * IsContinuePressed. While that flag is set, every slider change restarts the preview with the new
 * factors, and each CalibrationValueReceived report is copied into the two sliders. Save, reset
 * and Dispose all finish through EndCalibration, which stops a running preview and detaches every
 * handler.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.GUI.Dialogs;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.Language;
using R1Sdk.Models;
using Seldanor.View.Domain.InstrumentCommunication.R1;
using Seldanor.View.Domain.InstrumentCommunication;

namespace Seldanor.View.GUI.ViewModels
{

    public class CalibrationFactorViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Source of the InstrumentController used for every read, preview, write and stop in this
        /// class.
        /// </summary>
        readonly SettingsViewModel mySettingsViewModel;

        SliderSettingViewModel myGmSliderViewModel;
        SliderSettingViewModel mySsSliderViewModel;

        string calibrationLidName;

        string calibrationText1;
        string calibrationText2;

       

        /// <summary>
        /// True while a field-calibration preview is running. It gates whether slider changes
        /// restart the preview and whether EndCalibration sends a stop.
        /// </summary>
        bool isContinuePressed = false;

        #region RequestClose [event]

        /// <summary>
        /// Raised when this message box should be closed.
        /// </summary>
        public event Action RequestClose;

        /// <summary>
        /// Calls RequestClose
        /// </summary>
        void OnRequestClose()
        {
            this.RequestClose?.Invoke();
        }

        #endregion // RequestClose [event]

        public ICommand ShowCalibrationFactorsInstructionCommand { get; set; }
        public ICommand SaveFactorsCommand { get; set; }
        public ICommand ResetToFactoryCalibrationCommand { get; set; }
        public ICommand ContinueCommand { get; private set; }

        public string CalibrationLidName
        {
            get => calibrationLidName;
            set
            {
                if (value == calibrationLidName) { return; }

                calibrationLidName = value;
                OnPropertyChanged(nameof(this.CalibrationLidName));
            }
        }

        public string CalibrationText1
        {
            get => calibrationText1;
            set
            {
                calibrationText1 = value;
                OnPropertyChanged(nameof(this.CalibrationText1));
            }
        }

        public string CalibrationText2
        {
            get => calibrationText2;
            set
            {
                calibrationText2 = value;
                OnPropertyChanged(nameof(this.CalibrationText2));
            }
        }

        

        /// <summary>
        /// The setter also raises IsNotContinuePressed, so bindings to the inverse refresh together
        /// with this one.
        /// </summary>
        public bool IsContinuePressed
        {
            get => isContinuePressed;
            private set
            {
                isContinuePressed = value;
                OnPropertyChanged(nameof(this.IsContinuePressed));
                OnPropertyChanged(nameof(this.IsNotContinuePressed));
            }
        }

        public bool IsNotContinuePressed => !isContinuePressed;

       
        public CalibrationFactorViewModel(SettingsViewModel settingsViewModel)
        {
            this.mySettingsViewModel = settingsViewModel;

            this.ShowCalibrationFactorsInstructionCommand = new RelayCommand(param => OpenCalibrationFactorsInstruction());
            this.ResetToFactoryCalibrationCommand = new RelayCommand(param => this.OpenResetToFactoryCalibration());
            this.SaveFactorsCommand = new RelayCommand(param => this.OpenSaveFactors());
            this.ContinueCommand = new RelayCommand(param => this.Continue());

            // This runs before the sliders exist, so it must not touch them. It also fills both
            // instruction texts as a side effect.
            this.CalibrationLidName = GetCalculatedLidNameAndUpdateStatusBasedOnLid();

            myGmSliderViewModel = new SliderSettingViewModel();
            myGmSliderViewModel.Maximum = 1.2;
            myGmSliderViewModel.Minimum = 0.8;
            myGmSliderViewModel.SliderTitle = Strings.CalibrationFactorsGmCfTitle;

            mySsSliderViewModel = new SliderSettingViewModel();
            mySsSliderViewModel.Maximum = 1.2;
            mySsSliderViewModel.Minimum = 0.8;
            mySsSliderViewModel.SliderTitle = Strings.CalibrationFactorsSsCfTitle;
            
            // The sliders are loaded before the PropertyChanged handlers are attached, so these
            // initial assignments cannot restart a preview.
            UpdateSliderToCurrentFactors();

            myGmSliderViewModel.PropertyChanged += MyGmSliderViewModel_PropertyChanged;
            mySsSliderViewModel.PropertyChanged += MySsSliderViewModel_PropertyChanged;
        }

        private void UpdateSliderToCurrentFactors()
        {
            // A controller that is null or not an R1Controller yields the neutral factor 1.0.
            myGmSliderViewModel.Value = (mySettingsViewModel.InstrumentController as R1Controller)?.CurrentGmCf ?? 1.0;

            // Only the upper bound is enforced, and the comparison is made at two decimals. For
            // example, 1.204 rounds to 1.20 and is kept, while 1.25 is replaced by 1.2.
            if (Math.Round(myGmSliderViewModel.Value, 2) > Math.Round(myGmSliderViewModel.Maximum, 2))
            {
                myGmSliderViewModel.Value = Math.Round(myGmSliderViewModel.Maximum, 2);
            }

            mySsSliderViewModel.Value = (mySettingsViewModel.InstrumentController as R1Controller)?.CurrentSsCf ?? 1.0;

            if (Math.Round(mySsSliderViewModel.Value, 2) > Math.Round(mySsSliderViewModel.Maximum, 2))
            {
                mySsSliderViewModel.Value = Math.Round(mySsSliderViewModel.Maximum, 2);
            }
        }

        private string GetCalculatedLidNameAndUpdateStatusBasedOnLid()
        {
            // The lid name comes from the first probe's name. A missing controller or an empty
            // probe list gives null, which falls through to the mount-lid message below.
            var calculatedLidName = mySettingsViewModel.InstrumentController?.ProbeStatus.FirstOrDefault()?.Name;
            // A first probe named "Counter" is handled the same way as no probe: the generic
            // mount-lid text is shown instead of the instructions.
            if (calculatedLidName != null && calculatedLidName != "Counter")
            {
                CalibrationText1 = Strings.SettingsDialog_CalibrationFactorsInstruction;
                CalibrationText2 = Strings.SettingsDialog_CalibrationFactorsInstruction2;
                return calculatedLidName;
            }

            calculatedLidName = Strings.SettingsDialog_Tab_CalibrationMountLid;
            CalibrationText1 = Strings.SettingsDialog_Tab_CalibrationLidMissingMessage;
            CalibrationText2 = String.Empty;

            if (IsContinuePressed)
            {
                IsContinuePressed = false;
                EndCalibration();
            }
            return calculatedLidName;
        }

        private void MyGmSliderViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Slider moves before Continue, or after EndCalibration, do nothing here. During a
            // preview, each new value restarts the calibration with the updated factor.
            if (e.PropertyName == "Value" && IsContinuePressed)
            {
                RestartFieldCalibration();
            }
        }

        private void MySsSliderViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value" && IsContinuePressed)
            {
                RestartFieldCalibration();
            }
        }

        public SliderSettingViewModel GmSliderVm
        {
            get => myGmSliderViewModel;
            set
            {
                myGmSliderViewModel = value;
                OnPropertyChanged(nameof(this.GmSliderVm));
            }
        }

        public SliderSettingViewModel SsSliderVm
        {
            get => mySsSliderViewModel;
            set
            {
                mySsSliderViewModel = value;
                OnPropertyChanged(nameof(SsSliderVm));
            }
        }

        private static void OpenCalibrationFactorsInstruction()
        {
            // CodeBase is a URI rather than a plain path, so its scheme prefix is cut off to leave
            // a file-system directory that the resource path can be combined with.
            var location = (Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase)).Substring(6);

            try
            {
                ProcessWrapper.Start(Path.Combine(location, "Resources", "5000198-Selmetra_Biomedical_452R-Calibration_guide.pdf"));
            }
            catch (Exception)
            {
                // Any failure to start the viewer, including a missing file, ends in the same
                // error box.
                DialogManager.ShowCustomMessageBox(Strings.Error_CannotOpenCalibrationInstructionsFile, Strings.Error_UnknownErrorOccurred);
            }
        }

        private void OpenResetToFactoryCalibration()
        {
            // The calibration dialog is asked to close before the confirmation is shown.
            // EndCalibration then runs whether or not the user confirms.
            OnRequestClose();
            var dialogResult = DialogManager.ShowCustomMessageBox(Strings.ResetToFactoryCalibrationConfirmationMessage, Strings.ResetToFactoryCalibrationConfirmationTitle,
                MessageBoxButtons.OKCancel, new []{ Strings.Button_ResetToFactoryCalibration, Strings.Button_Cancel } );

            if (dialogResult == CustomDialogResult.Ok)
            {
                ResetToFactoryCalibration();
            }
            EndCalibration();

        }

        private void OpenSaveFactors()
        {
            OnRequestClose();

            // Both factors are shown with two decimals in the current culture, which matches the
            // hundredths later written. For example, 1.046 is displayed as 1.05 and sent as 105.
            string message = $"{Strings.CalibrationConfirmationMessage}" + Environment.NewLine + $"GM CF: {myGmSliderViewModel.Value.ToString("F2", System.Globalization.CultureInfo.CurrentCulture)}" + Environment.NewLine + $"SS CF: {mySsSliderViewModel.Value.ToString("F2", System.Globalization.CultureInfo.CurrentCulture )}";

            var dialogResult = DialogManager.ShowCustomMessageBox(message, Strings.CalibrationConfirmationTitle,
                MessageBoxButtons.OKCancel, new []{ Strings.Button_SaveFactors, Strings.Button_Cancel });

            if (dialogResult == CustomDialogResult.Ok)
            {
                SaveFactors();
            }
            EndCalibration();
        }

        private void SaveFactors()
        {
            try
            {
                // Factors are sent as hundredths in a byte, so 1.05 becomes 105; the product is
                // rounded to a whole number before the cast. Slider range 0.8–1.2 keeps
                // this within 80–120, well inside the byte range.
                mySettingsViewModel.InstrumentController.WriteFieldCalibration(true, (byte)LidTypeHelper.NameToLidType(CalibrationLidName),(byte)Math.Round(myGmSliderViewModel.Value*100), (byte)Math.Round(mySsSliderViewModel.Value*100));
            }
            catch (Exception e)
            {
                // A write failure is reported to the user but not rethrown. OpenSaveFactors still
                // calls EndCalibration afterwards.
                System.Windows.Forms.MessageBox.Show("Error when saving calibration:" + e.Message);
            }
        }

        private void ResetToFactoryCalibration()
        {
            try
            {
                // This passes false and 100 for both factors, which is 1.00 in the hundredths
                // encoding used by SaveFactors.
                mySettingsViewModel.InstrumentController.WriteFieldCalibration(false, (byte)LidTypeHelper.NameToLidType(CalibrationLidName), 100, 100);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error when resetting calibration:" + e.Message);
            }
        }

        private void Continue()
        {
            // The sliders are reloaded from the instrument before the flag is set. That way these
            // assignments do not each fire a preview restart through the slider handlers.
            UpdateSliderToCurrentFactors();

            IsContinuePressed = true;

            RestartFieldCalibration();
        }

        private void InstrumentController_CalibrationValueReceived(CalibrationPreviewReport report)
        {
            // Each factor's reading is picked by its Context. A missing entry leaves that slider
            // at 0 with empty unit and error text.
            var gmCalibrationValue =
                report.CalibrationValues.FirstOrDefault(r => r.Context == "Gm");
            var ssCalibrationValue = report.CalibrationValues.FirstOrDefault(r => r.Context == "Ss");

            GmSliderVm.CalibratedValue = gmCalibrationValue?.ScaledValue.Value ?? 0;
            GmSliderVm.Unit = gmCalibrationValue?.ScaledValue.Unit ?? string.Empty;
            GmSliderVm.ErrorValue = gmCalibrationValue?.ScaledValue?.ErrorText ?? string.Empty;

            SsSliderVm.CalibratedValue = ssCalibrationValue?.ScaledValue.Value ?? 0;
            SsSliderVm.Unit = ssCalibrationValue?.ScaledValue.Unit ?? string.Empty;
            SsSliderVm.ErrorValue = ssCalibrationValue?.ScaledValue?.ErrorText ?? string.Empty;
        }

        private void RestartFieldCalibration()
        {
            try
            {
                // The preview is started with the sliders' current values in hundredths. If this
                // call throws, the event subscription below is skipped.
                mySettingsViewModel.InstrumentController.StartFieldCalibration((byte)LidTypeHelper.NameToLidType(CalibrationLidName), (byte)Math.Round(GmSliderVm.Value * 100), (byte)Math.Round(SsSliderVm.Value*100));
                // Removing the handler before adding it keeps exactly one subscription from this
                // instance, however many times the preview is restarted.
                mySettingsViewModel.InstrumentController.CalibrationValueReceived -= InstrumentController_CalibrationValueReceived;
                mySettingsViewModel.InstrumentController.CalibrationValueReceived += InstrumentController_CalibrationValueReceived;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show("Error when starting calibration:" + e.Message);
            }
        }

        public void Dispose()
        {
            EndCalibration();
        }

        /// <summary>
        /// Safe to call more than once. Handler removal tolerates null sliders or a null
        /// controller, and a stop is sent only while a preview is running.
        /// </summary>
        public void EndCalibration()
        {
            if (myGmSliderViewModel != null)
                myGmSliderViewModel.PropertyChanged -= MyGmSliderViewModel_PropertyChanged;
            if (mySsSliderViewModel != null)
                mySsSliderViewModel.PropertyChanged -= MySsSliderViewModel_PropertyChanged;
            if (mySettingsViewModel?.InstrumentController != null)
                mySettingsViewModel.InstrumentController.CalibrationValueReceived -= InstrumentController_CalibrationValueReceived;
            try
            {
                if (IsContinuePressed && mySettingsViewModel?.InstrumentController != null)
                    mySettingsViewModel.InstrumentController.StopFieldCalibration();
                IsContinuePressed = false;
            }
            catch (Exception)
            {
            }

        }

    }
}
