using System;
using System.Windows;
using Seldanor.View.GUI.Dialogs;

namespace Seldanor.View.GUI.Utilities
{
    /// <summary>
    /// Shows one progress window at a time over a window of the application. Every call may come
    /// from any thread; the work is done on the UI thread.
    /// </summary>
    public static class ProgressManager
    {
        private static ProgressWindow progressWindow;

        /// <summary>
        /// Raised when the user presses Cancel in the progress window.
        /// </summary>
        public static event EventHandler Cancelled;

        /// <summary>
        /// Shows the progress window, closing one that is still open. It does not block: the caller
        /// closes it with <see cref="Close"/> when the work is done.
        /// </summary>
        /// <param name="owner">Window the progress window is centred on; may be null.</param>
        /// <param name="text">Text above the progress bar.</param>
        /// <param name="deterministic">false shows an indeterminate bar.</param>
        /// <param name="topMostOnlyToApplication">false keeps the window above all windows.</param>
        /// <param name="canCancel">Shows the Cancel button, which raises <see cref="Cancelled"/>.</param>
        /// <param name="closeOnCancel">Closes the window on Cancel; otherwise it stays, showing that it is
        /// cancelling, until <see cref="Close"/>.</param>
        public static void Show(Window owner, string text, bool deterministic, bool topMostOnlyToApplication, bool canCancel = false, bool closeOnCancel = true)
        {
            OnUiThread(() =>
            {
                CloseWindow();

                var window = new ProgressWindow(deterministic, topMostOnlyToApplication, canCancel)
                {
                    Text = text,
                    ShowInTaskbar = false
                };
                if (owner != null && owner.IsLoaded)
                {
                    window.Owner = owner;
                }
                else
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                window.Cancelled += (sender, args) =>
                {
                    Cancelled?.Invoke(sender, args);
                    if (closeOnCancel)
                    {
                        Close();
                    }
                };

                progressWindow = window;
                window.Show();
            });
        }

        /// <summary>
        /// Sets the bar to the percentage; does nothing when no progress window is open.
        /// </summary>
        public static void SetProgress(int percentage)
        {
            OnUiThread(() => progressWindow?.SetProgress(percentage));
        }

        /// <summary>
        /// Closes the progress window; does nothing when none is open.
        /// </summary>
        public static void Close()
        {
            OnUiThread(CloseWindow);
        }

        private static void CloseWindow()
        {
            if (progressWindow == null)
            {
                return;
            }

            var window = progressWindow;
            progressWindow = null;
            window.Close();
        }

        private static void OnUiThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                dispatcher.BeginInvoke(action);
            }
        }
    }
}
