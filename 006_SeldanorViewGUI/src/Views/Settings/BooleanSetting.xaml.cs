/*
 * A radio-button pair edits one boolean setting of a SettingsViewModel, found through the indexer
 * using this control's Name as the key. On load it binds the header to the setting's Name, sets
 * both radios from Value, and subscribes to Checked only afterwards, so the initial state is not
 * written back.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.GUI.ViewModels;
using Seldanor.View.Language;

namespace Seldanor.View.GUI.Views.Settings
{
    public partial class BooleanSetting
    {
        public BooleanSetting()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            Binding titleBinding = new Binding("title" + Name + "Binding")
            {
                Source = DataContext,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("[" + Name + "].Name")
            };

            contentFrame.SetBinding(HeaderedContentControl.HeaderProperty, titleBinding);

            // A group name per control keeps pairs on the same settings page independent.
            radioOn.GroupName = radioOff.GroupName = Name + "Group";

            bool settingIsOn = ((Seldanor.View.Domain.InstrumentCommunication.BooleanSetting)((SettingsViewModel)DataContext)[Name]).Value;

            radioOn.IsChecked = settingIsOn;
            radioOn.Content = Strings.SettingOn;

            radioOff.IsChecked = !settingIsOn;
            radioOff.Content = Strings.SettingOff;

            radioOn.Checked += RadioChecked;
            radioOff.Checked += RadioChecked;
        }

        /// <summary>
        /// Writes true only when radioOn is checked, then raises "ProbeSettings" on the view model.
        /// </summary>
        private void RadioChecked(object sender, RoutedEventArgs routedEventArgs)
        {
            ((Seldanor.View.Domain.InstrumentCommunication.BooleanSetting)((SettingsViewModel)DataContext)[Name]).Value = (radioOn.IsChecked.HasValue && radioOn.IsChecked.Value);
            ((SettingsViewModel)DataContext).OnPropertyChanged(new PropertyChangedEventArgs("ProbeSettings"));
        }
    }
}
