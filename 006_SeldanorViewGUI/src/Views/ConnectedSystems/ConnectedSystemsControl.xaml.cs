using System;
using System.Windows;

namespace Seldanor.View.GUI.Views.ConnectedSystems
{
    /// <summary>
    /// Interaction logic for ConnectedSystemsControl.xaml: the instrument drop-down of the session,
    /// the dose bar and the probes with their actions.
    /// </summary>
    public partial class ConnectedSystemsControl
    {
        public ConnectedSystemsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by the main window while the application is inactive, so the instrument list is
        /// closed once per deactivation.
        /// </summary>
        public bool ApplicationDeactivated { get; set; }

        /// <summary>
        /// Whether the instrument list stays open; false closes it.
        /// </summary>
        public bool KeepOpen
        {
            get { return instrumentList.IsOpen; }
            set { instrumentList.IsOpen = value; }
        }

        /// <summary>
        /// While the list is open the arrow keys belong to it, not to the measurement list.
        /// </summary>
        private void InstrumentListOpened(object sender, EventArgs e)
        {
            SetInstrumentListOpened(true);
        }

        private void InstrumentListClosed(object sender, EventArgs e)
        {
            SetInstrumentListOpened(false);
        }

        private static void SetInstrumentListOpened(bool opened)
        {
            var mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow?.VmMainWindow != null)
            {
                mainWindow.VmMainWindow.InstrumentListOpened = opened;
            }
        }

        /// <summary>
        /// The entry's command has run; the list closes.
        /// </summary>
        private void InstrumentItemClick(object sender, RoutedEventArgs e)
        {
            KeepOpen = false;
        }
    }
}
