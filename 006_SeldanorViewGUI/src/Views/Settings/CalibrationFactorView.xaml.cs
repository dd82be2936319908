/*
 * WPF user control whose constructor only builds the visual tree defined in its XAML.
 */
using System.Windows.Controls;

namespace Seldanor.View.GUI.Views.Settings
{
    public partial class CalibrationFactorView : UserControl
    {
        public CalibrationFactorView()
        {
            InitializeComponent();
        }
    }
}
