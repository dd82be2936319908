/*
 * Code-behind for the settings dialog, driven by a SettingsViewModel held in DataContext. The
 * probe tab is built in code from ProbeSettings and rebuilt on load, when the tab becomes visible
 * and when the probe reports it is ready. Edits to the checkboxes and the text box mark the view
 * model dirty. A save closes the dialog with a true result, and any other close reloads the stored
 * settings. The window follows CalibrationFactorVm, closing on its request and disposing it when
 * it is replaced; OnClosed undoes every subscription.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Seldanor.View.GUI.Properties;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.GUI.ViewModels;
using Language = Seldanor.View.Language;

namespace Seldanor.View.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// It is bound in the constructor to CloseCommandExecuted, so invoking it discards unsaved
        /// settings and closes the window.
        /// </summary>
        public static readonly RoutedCommand ExitCommand = new RoutedCommand();

        public SettingsWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;

            CommandBindings.Add(new CommandBinding(ExitCommand, CloseCommandExecuted));
            Loaded += OnLoaded;

            tabProbeSettings.IsVisibleChanged += TabProbeSettingsOnIsVisibleChanged;
        }

        /// <summary>
        /// Handles a calibration factor view model's close request by closing the whole window
        /// through the same reload path.
        /// </summary>
        private void RequestClose()
        {
            CloseCommandExecuted(null, null);
        }

        private void TabProbeSettingsOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // NewValue holds the tab's new IsVisible state. When the tab is hidden, selection
            // falls back to the general tab.
            if ((bool)dependencyPropertyChangedEventArgs.NewValue)
            {
                if((DataContext as SettingsViewModel).ProbeSettings != null)
                {
                    AddDetectorSettings();
                }
                if((DataContext as SettingsViewModel).SelectInstrumentSettings)
                {
                    (DataContext as SettingsViewModel).SelectedTabItem = tabProbeSettings;
                }
            }
            else
                (DataContext as SettingsViewModel).SelectedTabItem = tabGeneralSettings;
        }

        /// <summary>
        /// Requires DataContext to be a SettingsViewModel by the time the window loads, because the
        /// casts below are not checked.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {

            if ((DataContext as SettingsViewModel).ProbeSettings != null)
            {
                AddDetectorSettings();
            }
            (DataContext as SettingsViewModel).ProbeConnectedAndReady += OnProbeConnectedAndReady;
            (DataContext as SettingsViewModel).SettingsSaved += OnSettingsSaved;

            // Toggling any of these checkboxes or editing the start cell marks the view model
            // Dirty, and OnClosed detaches the same handlers.
            checkBoxSound.Checked += CheckBoxChanged;
            checkBoxSound.Unchecked += CheckBoxChanged;
            checkOverwrite.Checked += CheckBoxChanged;
            checkOverwrite.Unchecked += CheckBoxChanged;
            checkKeepSelectedCellInExcel.Checked += CheckBoxChanged;
            checkKeepSelectedCellInExcel.Unchecked += CheckBoxChanged;
            textExcelStartCell.TextChanged += TextBoxChanged;


            // Subscribe to the view-model's PropertyChanged so that the local CalibrationFactorViewModel
            // is updated once the parent sets it.
            var vm = DataContext as SettingsViewModel;
            if (vm != null)
            {
                vm.PropertyChanged += SettingsViewModel_PropertyChanged;
                // Also subscribe now in case the child was created before our instance.
                SubscribeCalibrationFactorVm(vm.CalibrationFactorVm);
            }
        }

        /// <summary>
        /// Setting DialogResult to true tells the ShowDialog caller that the settings were saved.
        /// </summary>
        private void OnSettingsSaved()
        {
            DialogResult = true;
            Close();
        }

        private void OnProbeConnectedAndReady()
        {
            // The probe event may arrive on another thread, so the call re-posts itself to the UI
            // thread, where the controls below must be created.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(OnProbeConnectedAndReady), null);
                return;
            }
            AddDetectorSettings();
        }

        /// <summary>
        /// Replaces the probe tab's content with a scrollable stack holding one control per
        /// ProbeSettings item. Each control is named by the item's Key and shares this window's
        /// DataContext. A repeat call builds a fresh set instead of adding to the old one.
        /// </summary>
        private void AddDetectorSettings()
        {
            ScrollViewer scrollViewer = new ScrollViewer();
            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            StackPanel stackPanel = new StackPanel();
            scrollViewer.Content = stackPanel;

            foreach (var settingItem in (DataContext as SettingsViewModel).ProbeSettings.Items)
            {
                UserControl detectorSetting;
                // The control is chosen by the domain setting's type. Any other type throws, and
                // since the tab content is only assigned at the end, the tab keeps what it showed
                // before.
                if (settingItem is Seldanor.View.Domain.InstrumentCommunication.BooleanSetting)
                    detectorSetting = new Seldanor.View.GUI.Views.Settings.BooleanSetting { Name = settingItem.Key, DataContext = DataContext };
                else if (settingItem is Seldanor.View.Domain.InstrumentCommunication.RangeSetting)
                    detectorSetting = new Seldanor.View.GUI.Views.Settings.RangeSetting { Name = settingItem.Key, DataContext = DataContext };
                else if (settingItem is Seldanor.View.Domain.InstrumentCommunication.EnumSetting)
                    detectorSetting = new Seldanor.View.GUI.Views.Settings.EnumSetting { Name = settingItem.Key, DataContext = DataContext };
                else
                    throw new InvalidOperationException("The settings type is not supported.");

                stackPanel.Children.Add(detectorSetting);
            }

            tabProbeSettings.Content = scrollViewer;
        }

        private void CloseCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Reload restores the user settings to their last saved values, so edits the view
            // model did not save are dropped before closing.
            Settings.Default.Reload();

            Close();
        }
        
        private void TextBoxChanged(object sender, TextChangedEventArgs e)
        {
            (DataContext as SettingsViewModel).Dirty = true;
        }

		private void CheckBoxChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as SettingsViewModel).Dirty = true;
        }


        /// <summary>
        /// Uses the same reload-and-close path as the exit command.
        /// </summary>
        private void SettingsWindow_OnClosed(object sender, EventArgs e)
        {
            CloseCommandExecuted(sender, null);
        }
        
        /// <summary>
        /// Detaches every handler attached in the constructor and in OnLoaded, drops the
        /// calibration factor subscription and disposes that view model.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            (DataContext as SettingsViewModel).ProbeConnectedAndReady -= OnProbeConnectedAndReady;
            (DataContext as SettingsViewModel).SettingsSaved -= OnSettingsSaved;

            checkBoxSound.Checked -= CheckBoxChanged;
            checkBoxSound.Unchecked -= CheckBoxChanged;
            checkOverwrite.Checked -= CheckBoxChanged;
            checkOverwrite.Unchecked -= CheckBoxChanged;
            checkKeepSelectedCellInExcel.Checked -= CheckBoxChanged;
            checkKeepSelectedCellInExcel.Unchecked -= CheckBoxChanged;
            textExcelStartCell.TextChanged -= TextBoxChanged;

            Loaded -= OnLoaded;
            tabProbeSettings.IsVisibleChanged -= TabProbeSettingsOnIsVisibleChanged;

            // Cleanup the settings view-model subscription.
            var vm = DataContext as SettingsViewModel;
            if (vm != null)
                vm.PropertyChanged -= SettingsViewModel_PropertyChanged;

            // Cleanup any subscription from our local CalibrationFactorViewModel.
            if (_lastCalibrationFactorVm != null)
            {
                _lastCalibrationFactorVm.RequestClose -= RequestClose;
                _lastCalibrationFactorVm.Dispose();
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Holds the calibration factor view model this window is subscribed to. There is at most
        /// one at a time, and the window disposes it when it is replaced or when the window closes.
        /// </summary>
        private CalibrationFactorViewModel _lastCalibrationFactorVm;

        private void SettingsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the CalibrationFactorVm gets set, subscribe to its close event.
            if (e.PropertyName == nameof(SettingsViewModel.CalibrationFactorVm))
            {
                var vm = sender as SettingsViewModel;
                SubscribeCalibrationFactorVm(vm?.CalibrationFactorVm);
            }
        }

        /// <summary>
        /// Detaches and disposes the previous instance before attaching to the new one; a null
        /// newVm only clears the field.
        /// </summary>
        private void SubscribeCalibrationFactorVm(CalibrationFactorViewModel newVm)
        {
            if (_lastCalibrationFactorVm != null)
            {
                _lastCalibrationFactorVm.RequestClose -= RequestClose;
                _lastCalibrationFactorVm.Dispose();
            }

            if (newVm != null)
                newVm.RequestClose += RequestClose;

            _lastCalibrationFactorVm = newVm;
        }
    }
}
