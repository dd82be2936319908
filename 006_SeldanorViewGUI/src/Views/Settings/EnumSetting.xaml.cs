/*
 * Shows one enumerated setting as a titled combo box; the control's Name is the key into the
 * SettingsViewModel indexer. On Loaded it binds the header to that setting's Name, fills the list,
 * selects the current value and only then starts listening. A user selection writes the new key
 * into the setting and raises EnumSettingChanged to the view model with the old key. When the view
 * model cancels a change, the selection reverts to the old value without raising another change.
 * Unloaded removes these subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.GUI.ViewModels;

namespace Seldanor.View.GUI.Views.Settings
{
    public partial class EnumSetting
    {
        public EnumSetting()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        public event Action<Domain.InstrumentCommunication.EnumSetting, string> EnumSettingChanged;

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            contentComboBox.SelectionChanged -= ContentComboBoxOnSelectionChanged;
            EnumSettingChanged -= (DataContext as SettingsViewModel).OnEnumSettingChanged;
            (DataContext as SettingsViewModel).EnumSettingCanceled -= OnEnumSettingCanceled;

        }

        /// <summary>
        /// Setting SelectedValue before attaching the SelectionChanged handler keeps the initial
        /// selection from being reported as a user change.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var titleBinding = new Binding("title" + Name + "Binding")
            {
                Source = DataContext,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("[" + Name + "].Name")
            };
            contentFrame.SetBinding(HeaderedContentControl.HeaderProperty, titleBinding);
            var setting = (DataContext as SettingsViewModel)[Name] as Domain.InstrumentCommunication.EnumSetting;
            contentComboBox.ItemsSource = setting.Entries;
            contentComboBox.SelectedValue = setting.Value;
            contentComboBox.SelectionChanged += ContentComboBoxOnSelectionChanged;
            EnumSettingChanged += (DataContext as SettingsViewModel).OnEnumSettingChanged;
            (DataContext as SettingsViewModel).EnumSettingCanceled += OnEnumSettingCanceled;
        }

        /// <summary>
        /// The view model raises this for every enum setting, so the reference check keeps only the
        /// one behind this control. The handler is detached while the old value is restored, so the
        /// revert does not itself raise EnumSettingChanged.
        /// </summary>
        private void OnEnumSettingCanceled(KeyAndName setting, string oldValue)
        {
            if(setting != (DataContext as SettingsViewModel)[Name] as Domain.InstrumentCommunication.EnumSetting)
                return;
            contentComboBox.SelectionChanged -= ContentComboBoxOnSelectionChanged;
            contentComboBox.SelectedValue = oldValue;
            contentComboBox.SelectionChanged += ContentComboBoxOnSelectionChanged;
        }
        private void ContentComboBoxOnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            var setting = (DataContext as SettingsViewModel)[Name] as Domain.InstrumentCommunication.EnumSetting;
            // The first selection removes nothing, so there is no old value then.
            var entry = selectionChangedEventArgs.RemovedItems.Count > 0 ? selectionChangedEventArgs.RemovedItems[0] as EnumSettingEntry : null;
            var oldValue = entry?.Key;
            // The setting is updated before the event is raised, so subscribers read the new value
            // on the setting and get the previous key as the second argument.
            setting.Value = contentComboBox.SelectedValue.ToString();
            // BeginInvoke starts the subscribers without waiting for them to finish.
            EnumSettingChanged?.BeginInvoke(setting, oldValue, null, null);
        }
    }
}
