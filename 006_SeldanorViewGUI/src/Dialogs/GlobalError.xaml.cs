using System;
using System.Windows;

namespace Seldanor.View.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for GlobalError.xaml: shows the error an instrument reports with its
    /// measurements. DialogManager shows it non-modal and closes it once the error has cleared.
    /// </summary>
    public partial class GlobalError : Window
    {
        public GlobalError(Window owner)
        {
            InitializeComponent();
            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            Owner = owner;
        }

        /// <summary>
        /// True once the window has closed, by the user or by DialogManager.
        /// </summary>
        public bool IsClosed { get; private set; }

        private void GlobalError_OnClosed(object sender, EventArgs e)
        {
            IsClosed = true;
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
