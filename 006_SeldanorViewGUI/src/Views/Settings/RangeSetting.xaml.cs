/*
 * Shows a numeric range setting, looked up by the control's Name in the SettingsViewModel, as a
 * title and a formatted value with increase and decrease commands. The command bindings are added
 * on Loaded, after rangeSetting has been found, because the CanExecute handlers read it. Each step
 * changes Value by Step, redraws the text and raises PropertyChanged for ProbeSettings on the view
 * model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Seldanor.View.GUI.ViewModels;

namespace Seldanor.View.GUI.Views.Settings
{
    public partial class RangeSetting
    {
        /// <summary>
        /// Created once, before any instance, because the buttons read them while the XAML loads;
        /// each instance handles them through its own CommandBindings.
        /// </summary>
        public static RoutedCommand IncreaseCommand { get; private set; } = new RoutedCommand();
        public static RoutedCommand DecreaseCommand { get; private set; } = new RoutedCommand();
        private Domain.InstrumentCommunication.RangeSetting rangeSetting = null;
        public RangeSetting()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            rangeSetting = (DataContext as SettingsViewModel)[Name] as Domain.InstrumentCommunication.RangeSetting;
            textBlock.Text = FormatSettingsValue(rangeSetting);
            CommandBindings.Add(new System.Windows.Input.CommandBinding(IncreaseCommand, IncreaseExecuted, IncreaseCanExecute));
            CommandBindings.Add(new System.Windows.Input.CommandBinding(DecreaseCommand, DecreaseExecuted, DecreaseCanExecute));

            var titleBinding = new Binding("title" + Name + "Binding")
            {
                Source = DataContext, 
                Mode = System.Windows.Data.BindingMode.OneWay,
                Path = new System.Windows.PropertyPath("[" + Name + "].Name")
            };
            contentFrame.SetBinding(HeaderedContentControl.HeaderProperty, titleBinding);
        }
        private void IncreaseExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            // Only the IncreaseCanExecute check keeps Value at or below Max; this handler adds
            // Step without clamping.
            rangeSetting.Value += rangeSetting.Step;
            textBlock.Text = FormatSettingsValue(rangeSetting);
            NotifyProbeSettingsChanged();
        }

        private void DecreaseExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            rangeSetting.Value -= rangeSetting.Step;
            textBlock.Text = FormatSettingsValue(rangeSetting);
            NotifyProbeSettingsChanged();
        }

        private void IncreaseCanExecute(object sender, CanExecuteRoutedEventArgs canExecuteRoutedEventArgs)
        {
            // Checks rangeSetting.Value itself, not the rounded value in the displayed text.
            canExecuteRoutedEventArgs.CanExecute = rangeSetting.Value + rangeSetting.Step <= rangeSetting.Max;
        }

        /// <summary>
        /// Mirrors the increase check: with Min 0 and Step 0.5, Value 0.5 may step to 0, and Value
        /// 0.4 may not.
        /// </summary>
        private void DecreaseCanExecute(object sender, CanExecuteRoutedEventArgs canExecuteRoutedEventArgs)
        {
            canExecuteRoutedEventArgs.CanExecute = rangeSetting.Value - rangeSetting.Step >= rangeSetting.Min;
        }
        private void NotifyProbeSettingsChanged()
        {
            (DataContext as SettingsViewModel).OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("ProbeSettings"));
        }
        /// <summary>
        /// Rounds the decimal Value to the computed number of places and appends a space and Unit.
        /// For Step 0.5, Log10 is about -0.3, and the int cast truncates it to 0, but the scale in
        /// GetBits is 1, so Value 2.35 with Unit mm prints as 2.4 mm. Math.Round on a decimal
        /// rounds halves to even.
        /// </summary>
        public static string FormatSettingsValue(Domain.InstrumentCommunication.RangeSetting rangeSetting)
        {
            // Decimals shown come from Step: Step 0.01 gives Log10 = -2, Min(1, -2) = -2, Abs
            // gives 2 places; Step 10 gives Min(1, 1) = 1 place. Step's own decimal places are
            // the least shown, so Step 0.25 gives 2 places.
            return Math.Round(rangeSetting.Value, Math.Max(Math.Abs(Math.Min(1, (int)Math.Log10((double)rangeSetting.Step))), (decimal.GetBits(rangeSetting.Step)[3] >> 16) & 0xFF)) + " " + rangeSetting.Unit;
        }
    }
}
