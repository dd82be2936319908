using System.Windows;
using System.Windows.Controls;

namespace Seldanor.View.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for ConnectToX2Dialog.xaml: asks for the IP address of an X2 base unit.
    /// </summary>
    public partial class ConnectToX2Dialog : Window
    {
        /// <param name="address">Pre-fills the address box, e.g. the last address entered; may be null.</param>
        public ConnectToX2Dialog(string address)
        {
            InitializeComponent();
            _addressTextBox.Text = address ?? string.Empty;
            _addressTextBox.SelectAll();
            _connectButton.IsEnabled = !string.IsNullOrWhiteSpace(_addressTextBox.Text);
        }

        /// <summary>
        /// The address entered when Connect was pressed; null when the dialog was cancelled or
        /// closed.
        /// </summary>
        public string Address { get; private set; }

        private void AddressTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            _connectButton.IsEnabled = !string.IsNullOrWhiteSpace(_addressTextBox.Text);
        }

        private void ConnectButton_OnClick(object sender, RoutedEventArgs e)
        {
            Address = _addressTextBox.Text.Trim();
            DialogResult = true;
        }
    }
}
