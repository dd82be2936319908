/*
 * A notice window attached to its owner that closes when its button is clicked.
 */
using System.Windows;

namespace Seldanor.View.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for UpdateNotificationWindow.xaml
    /// </summary>
    public partial class UpgradeWindow : Window
    {
        public UpgradeWindow(Window owner)
        {
            Owner = owner;
            InitializeComponent();
        }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
