/*
 * Builds the control from its XAML and attaches Loaded and DataContextChanged handlers, both with
 * empty bodies, so this code reads no setting and stores nothing in the static command properties
 * or in rangeSetting.
 */
using System.Windows;

namespace Seldanor.View.GUI.Views.Settings
{
    public partial class SliderSetting
    {
        public static System.Windows.Input.RoutedCommand IncreaseCommand { get; private set; }
        public static System.Windows.Input.RoutedCommand DecreaseCommand { get; private set; }
        private Domain.InstrumentCommunication.RangeSetting rangeSetting = null;
        public SliderSetting()
        {
            InitializeComponent();            
            Loaded += OnLoaded;
            DataContextChanged += SliderSetting_DataContextChanged;
        }

        private void SliderSetting_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
        }
    }
}
