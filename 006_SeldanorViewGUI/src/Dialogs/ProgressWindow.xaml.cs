/*
 * Shows a WPF progress window with a title, a progress bar and an optional cancel button. The
 * window is its own DataContext, so its bindings read the properties declared here. Clicking
 * cancel relabels the button and raises Cancelled for the owner to handle. The window is either
 * topmost over all windows, or it is refocused now and then while progress is reported.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Seldanor.View.GUI.Dialogs
{
    /// <summary>Shows a progress window</summary>
    public sealed partial class ProgressWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// When true the window is not system-wide Topmost, and SetProgress pulls focus back to it
        /// instead.
        /// </summary>
        private readonly bool isTopMostOnlyToApplication;
        public bool InDeterministic { get; set; }
        /// <summary>Creates the progress window</summary>
        /// <param name="deterministic">set progressbar indeterminate when not in deterministic mode</param>
        public ProgressWindow(bool deterministic, bool topMostOnlyToApplication = true, bool canCancel = false)
        {
            InitializeComponent();

            CancelButtonText = Seldanor.View.Language.Strings.Button_Cancel;
            // Focus goes to the button only when it will be visible; otherwise the button is
            // collapsed.
            if (canCancel) _cancelButton.Focus();
            _cancelButton.Visibility = canCancel ? Visibility.Visible : Visibility.Collapsed;

            isTopMostOnlyToApplication = topMostOnlyToApplication;
            Topmost = !isTopMostOnlyToApplication;
            // The bar is indeterminate exactly when deterministic is false, and InDeterministic
            // mirrors that value.
            InDeterministic = _progressBarProgress.IsIndeterminate = !deterministic;

            DataContext = this;
        }

        public string Text
        {
            set { _title.Text = value; }
        }

        /// <summary>Sets the progress</summary>
        /// <param name="percentage">percent done</param>
        public void SetProgress(int percentage)
        {
            _progressBarProgress.Value = percentage;

            if (isTopMostOnlyToApplication)
            {
                // The window is refocused only on multiples of 5: 0, 5 and 10 refocus, while 7
                // does not.
                if (percentage % 5 == 0)
                {
                    Focus();
                }
            }
        }

        public event EventHandler Cancelled;

        private void _cancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The label changes before handlers run, and every further click raises Cancelled
            // again.
            CancelButtonText = Seldanor.View.Language.Strings.Button_Cancelling;
            Cancelled?.Invoke(sender, EventArgs.Empty);
        }

        private string cancelButtonText = Seldanor.View.Language.Strings.Button_Cancel;
        public string CancelButtonText
        {
            get
            {
                return cancelButtonText;
            }
            set
            {
                cancelButtonText = value;
                // CallerMemberName supplies "CancelButtonText" as the property name.
                OnPropertyChanged();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
