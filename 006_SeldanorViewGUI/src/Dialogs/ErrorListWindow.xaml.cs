using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Seldanor.View.GUI.ViewModels;

namespace Seldanor.View.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for ErrorListWindow.xaml: the errors reported by instruments, one message
    /// each, collected while the window is open (DialogManager.ShowRsViewError).
    /// </summary>
    public partial class ErrorListWindow : Window
    {
        private readonly ObservableCollection<string> messages = new ObservableCollection<string>();
        private List<SessionViewModel> sessionViewModels;

        public ErrorListWindow(Window owner, string message, List<SessionViewModel> sessionViewModels, bool tryToReconnect)
        {
            InitializeComponent();
            if (owner == null)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            Owner = owner;
            _messageList.ItemsSource = messages;
            AddMessage(message, sessionViewModels, tryToReconnect);
        }

        /// <summary>
        /// True once the window has closed.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// Adds a message. The Reconnect button shows once any of the errors came from an unstable
        /// connection.
        /// </summary>
        /// <param name="message">The error text, already prefixed with the instrument id.</param>
        /// <param name="sessionViewModels">The sessions whose instruments reported the errors.</param>
        /// <param name="tryToReconnect">Whether the user may try to reconnect.</param>
        public void AddMessage(string message, List<SessionViewModel> sessionViewModels, bool tryToReconnect)
        {
            messages.Add(message);
            this.sessionViewModels = sessionViewModels;
            if (tryToReconnect)
            {
                _reconnectButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The messages shown, one a line.
        /// </summary>
        public string CurrentContent()
        {
            return string.Join(Environment.NewLine, messages);
        }

        private void ReconnectButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Each session searches for its last instrument and reconnects if it is found.
            foreach (var sessionViewModel in sessionViewModels)
            {
                sessionViewModel.VmInstruments?.ReconnectWithSearchIfNeeded();
            }
            Close();
        }

        private void ErrorListWindow_OnClosed(object sender, EventArgs e)
        {
            IsClosed = true;
        }
    }
}
