/*
 * Raises a PropertyChanged event on the WPF UI thread through one shared instance, and forwards
 * calls made on other threads to the dispatcher stored in UIDispatcher.
 */
namespace Seldanor.View.Domain.Utilities
{
    using System;
    using System.ComponentModel;
    using System.Windows.Threading;

    public class PropertyChangedHelper
    {
        private static readonly PropertyChangedHelper instance = new PropertyChangedHelper();

        /// <summary>
        /// Must be assigned before any notification that has subscribers, or OnPropertyChanged
        /// throws.
        /// </summary>
        public static Dispatcher UIDispatcher;

        public static PropertyChangedHelper Instance
        {
            get
            {
                return instance;
            }
        }
        public void OnPropertyChanged(object sender, string propertyName, PropertyChangedEventHandler propertyChanged)
        {
            if (propertyChanged == null)
            {
                return;
            }
            if (UIDispatcher == null)
            {
                throw new ApplicationException("UIDisdpatcher not set");
            }

            if (!UIDispatcher.CheckAccess())
            {
                // The call is queued and returns at once, so the handlers run later, when this
                // method is entered again on the UI thread.
                UIDispatcher.BeginInvoke(new Action(() => OnPropertyChanged(sender, propertyName, propertyChanged)));
                return;
            }

            propertyChanged(sender, new PropertyChangedEventArgs(propertyName));
        }
    }
}
