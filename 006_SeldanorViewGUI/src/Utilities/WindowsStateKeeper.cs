using System;
using System.Globalization;
using System.Windows;
using Seldanor.View.GUI.Properties;

namespace Seldanor.View.GUI.Utilities
{
    /// <summary>
    /// Keeps the placement of the main window in the user settings, so the next start opens it
    /// where and as large as it was closed.
    /// </summary>
    public class WindowsStateKeeper
    {
        /// <summary>
        /// Applies the stored placement. Nothing is applied when none is stored, or when it no longer
        /// overlaps the screens (e.g. a monitor was removed).
        /// </summary>
        public void UseStoredState(Window window)
        {
            Rect bounds;
            try
            {
                bounds = Rect.Parse(Settings.Default.WindowBounds);
            }
            catch (Exception)
            {
                return;
            }

            var screens = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0 || !screens.IntersectsWith(bounds))
            {
                return;
            }

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = bounds.Left;
            window.Top = bounds.Top;
            window.Width = bounds.Width;
            window.Height = bounds.Height;
            if (Settings.Default.WindowMaximized)
            {
                window.WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// Stores the placement; for a maximized or minimized window the size it is restored to.
        /// </summary>
        public void StoreCurrentState(Window window)
        {
            var bounds = window.WindowState == WindowState.Normal
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;

            Settings.Default.WindowBounds = bounds.ToString(CultureInfo.InvariantCulture);
            Settings.Default.WindowMaximized = window.WindowState == WindowState.Maximized;
            Settings.Default.Save();
        }
    }
}
