using System;
using System.Windows;

namespace Seldanor.View.GUI.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml: a message with the buttons DialogManager makes
    /// visible; the pressed button is kept in Result.
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        /// <summary>
        /// Called once by UseSignalClose with an action that closes the box; the caller keeps the
        /// action and runs it, from any thread, when the box is no longer needed.
        /// </summary>
        public delegate void SignalClose(Action close);

        /// <summary>
        /// A close signalled before the box was shown is carried out once it is loaded.
        /// </summary>
        private bool closeSignalled;

        public CustomMessageBox()
        {
            InitializeComponent();

            // Owned by the main window when there is one, like the other dialogs.
            var owner = Application.Current?.MainWindow;
            if (owner != null && owner != this && owner.IsLoaded)
            {
                Owner = owner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        public string Message
        {
            get { return _message.Text; }
            set { _message.Text = value; }
        }

        /// <summary>
        /// The button the user pressed. Cancel (IsCancel), Esc and any other way of closing leave
        /// DialogResult false, which DialogManager reports as Cancel.
        /// </summary>
        public CustomDialogResult Result { get; private set; } = CustomDialogResult.Cancel;

        /// <summary>
        /// Hands the caller an action that closes the box without a button being pressed.
        /// </summary>
        public void UseSignalClose(SignalClose signalClose)
        {
            signalClose(() => Dispatcher.BeginInvoke((Action)CloseOnSignal));
        }

        private void CloseOnSignal()
        {
            if (IsLoaded)
            {
                Close();
            }
            else
            {
                closeSignalled = true;
            }
        }

        private void CustomMessageBox_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (closeSignalled)
            {
                Close();
            }
        }

        private void CloseWith(CustomDialogResult result)
        {
            Result = result;
            DialogResult = true;
        }

        private void ButtonYes_OnClick(object sender, RoutedEventArgs e)
        {
            CloseWith(CustomDialogResult.Yes);
        }

        private void ButtonNo_OnClick(object sender, RoutedEventArgs e)
        {
            CloseWith(CustomDialogResult.No);
        }

        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            CloseWith(CustomDialogResult.Ok);
        }
    }
}
