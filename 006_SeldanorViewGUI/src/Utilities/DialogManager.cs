using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using Seldanor.View.GUI.Dialogs;
using Seldanor.View.GUI.ViewModels;
using Seldanor.View.Language;

// ReSharper disable RedundantNameQualifier

namespace Seldanor.View.GUI.Utilities
{
    /// <summary>
    ///     Responsible for opening and managing main windows related to the application's
    ///     dialogs.
    /// </summary>
    public static class DialogManager
    {
        /// <summary>
        /// Guards the global error window fields in CloseGlobalErrorWindow.
        /// </summary>
        private static readonly object locker = "Lock";
        /// <summary>
        /// Instrument ids already shown in the open error list. Cleared only when a new error list
        /// window is opened.
        /// </summary>
        private static readonly List<string> devicesInErrorList = new List<string>();
        /// <summary>
        /// This same list instance is handed to every error list window.
        /// </summary>
        private static readonly List<SessionViewModel> sessionViewModelsInErrorList = new List<SessionViewModel>();
        private static GlobalError globalErrorWindow;
        private static ErrorListWindow errorListWindow;
        private static Domain.Session.ISessionController globalErrorSessionController;

        /// <summary>
        /// Null when Application.Current.MainWindow is not a MainWindow, for example before it is
        /// assigned.
        /// </summary>
        public static MainWindow OwnerWindow
        {
            get
            {
                return Application.Current.MainWindow as MainWindow;
            }
        }

        /// <summary>
        /// Close the global error window
        /// </summary>
        private static void CloseGlobalErrorWindow()
        {
            // Unsubscribes before the null check so the handler stops firing even when the window
            // is already gone. globalErrorSessionController keeps its value.
            lock (locker)
            {
                // Unsubscribe the event
                if (globalErrorSessionController != null)
                {
                    globalErrorSessionController.MeasurementReceivedFromInstrument -=
                        SessionControllerOnMeasurementsReceivedFromInstrumentGlobalError;
                }

                if (globalErrorWindow == null)
                {
                    return;
                }

                globalErrorWindow.Close();
                globalErrorWindow = null;
            }
        }

        /// <summary>
        ///     Used to close the error list window independently of the error list itself.
        /// </summary>
        public static void CloseErrorListWindow()
        {
            // Does nothing when no error list is open.
            if (errorListWindow == null || errorListWindow.IsClosed)
                return;

            errorListWindow.Close();
        }

        /// <summary>
        ///     Shows error dialog with text from param errorMessage or if instrumentId is from a bootloader also to re-flash bootloader.
        /// </summary>
        /// <param name="instrumentId">The source of the error message.</param>
        /// <param name="errorMessage">The error message reported from instrument or x2.</param>
        /// <param name="sessionViewModel">The session view model.</param>
        /// <param name="tryToReconnect">
        ///     a value whether or not the error was from an unstable connection and therefore should give
        ///     the user the option to try to reconnect.
        /// </param>
        public static void ShowRsViewError(string instrumentId, string errorMessage, SessionViewModel sessionViewModel, bool tryToReconnect = false)
        {
            // WPF windows must be created and touched on the dispatcher thread. BeginInvoke means
            // callers from other threads return before the dialog appears.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() => ShowRsViewError(instrumentId, errorMessage, sessionViewModel, tryToReconnect)));
                return;
            }

            // Ids containing both "vid" and "pid" are blanked, so the message shows without a
            // prefix. All such ids share the empty key, so only the first is listed while the
            // window stays open.
            if (new string[] { "vid", "pid" }.All(s => instrumentId.Contains(s)))
            {
                instrumentId = "";
            }

            //Everything inside the {} is interpreted as formatting, which it then instantly removes (and shouldn't)
            instrumentId = instrumentId.Replace("{", "{{");
            // An unmatched brace in the id would otherwise make string.Format throw
            // FormatException.
            instrumentId = instrumentId.Replace("}", "}}");

            // Without an id, errorMessage is used as is and never passes through string.Format.
            var message = string.IsNullOrWhiteSpace(instrumentId)
                                        ? errorMessage
                                        : string.Format(instrumentId+ ": " +(errorMessage ?? string.Empty).Replace("{", "{{").Replace("}", "}}"));

            // ShowDialog blocks until the list closes but keeps pumping the dispatcher. Calls
            // queued by BeginInvoke meanwhile take the branch below and append to this open
            // window.
            if (errorListWindow == null || errorListWindow.IsClosed)
            {
                devicesInErrorList.Clear();
                sessionViewModelsInErrorList.Clear();
                devicesInErrorList.Add(instrumentId);
                if (sessionViewModel != null && !sessionViewModelsInErrorList.Contains(sessionViewModel))
                    sessionViewModelsInErrorList.Add(sessionViewModel);
                errorListWindow = new ErrorListWindow(OwnerWindow, message, sessionViewModelsInErrorList, tryToReconnect);
                errorListWindow.ShowDialog();
            }
            else if (!devicesInErrorList.Contains(instrumentId))
            {
                if (sessionViewModel != null && !sessionViewModelsInErrorList.Contains(sessionViewModel))
                    sessionViewModelsInErrorList.Add(sessionViewModel);
                devicesInErrorList.Add(instrumentId);
                errorListWindow.AddMessage(message, sessionViewModelsInErrorList, tryToReconnect);
            }
        }

        /// <summary>
        ///     Gets the current error to text. Returns empty string if rsviewerror is closed.
        /// </summary>
        /// <value> The current rsview error text.</value>
        public static string CurrentRsViewErrorText
        {
            get
            {
                // Empty string when no error list is open.
                if (errorListWindow == null || errorListWindow.IsClosed)
                    return string.Empty;

                return errorListWindow.CurrentContent();
            }
        }

        /// <summary>
        ///     Shows a Global Error Window
        /// </summary>
        /// <param name="measurement">last measurement containing the global error</param>
        /// <param name="sessionController">the associated sessionController</param>
        public static void ShowGlobalErrorWindow(Domain.Session.IMeasurement measurement, Domain.Session.ISessionController sessionController)
        {
            // Close Error Window for other controller (since same global error)
            if (sessionController != globalErrorSessionController)
                CloseGlobalErrorWindow();

            // open the window
            if (globalErrorWindow == null || globalErrorWindow.IsClosed)
            {
                // Only one global error window exists at a time. A different controller first
                // closes the current one and drops its subscription.
                globalErrorWindow = new GlobalError(OwnerWindow)
                {
                    DataContext = measurement
                };

                // Kept so CloseGlobalErrorWindow unsubscribes from this controller.
                globalErrorSessionController = sessionController; // For clean close later

                // Subscribe to the event
                sessionController.MeasurementReceivedFromInstrument += SessionControllerOnMeasurementsReceivedFromInstrumentGlobalError;

                // Non-modal, so measurements keep arriving and the handler can close the window
                // once ErrorName is null.
                globalErrorWindow.Show();
            }
            else
            {
                // An open window is reused and shows the latest measurement.
                globalErrorWindow.DataContext = measurement;
                globalErrorWindow.Activate();
            }
        }


        /// <summary>
        ///     Shows the measurements browser.
        /// </summary>
        public static void ShowMeasurementBrowser(bool selectInstrumentControllerEnabled)
        {
            // Create new ViewModel
            var vmMeasurementBrowser = new MeasurementBrowserViewModel(OwnerWindow.VmMainWindow.Domain,OwnerWindow.VmMainWindow.Domain.InstrumentController, selectInstrumentControllerEnabled);
            // A new view model per call, disposed only after ShowDialog returns, that is after the
            // window has closed.
            var browserWindow = new MeasurementBrowser(OwnerWindow) { DataContext = vmMeasurementBrowser };

            // Open the MeasurementBrowser window in modal state
            vmMeasurementBrowser.OnRequestClose += (s, e) => browserWindow.Close();
            // OnRequestClose lets the view model close the modal window.
            browserWindow.ShowDialog();
            vmMeasurementBrowser.Dispose();
        }

        /// <summary>
        ///     Shows the settings window.
        /// </summary>
        /// <param name="selectSensorSettings">if set to <c>true</c> [select sensor settings].</param>
        public static void ShowSettingsWindow(bool selectSensorSettings = false)
        {
            // Any exception, including one raised while the dialog is open, ends in the generic
            // settings error message.
            try
            {
                // SelectedSession may be null, in which case a null instrument controller is
                // passed.
                var formatHelper = new ExcelExportFormatSelectionHelper(null, null, OwnerWindow.VmMainWindow.SelectedSession?.InstrumentController);
                using (var vmSettings = new SettingsViewModel(OwnerWindow.VmMainWindow.Domain, formatHelper))
                {
                    //Save the selected state of the export formats, so it can be restored (potentially) later
                    formatHelper.SaveExcelExportFormatSelectedState();

                    // Create settings dialog
                    var settingsWindow = new SettingsWindow(OwnerWindow) { DataContext = vmSettings };
                    vmSettings.SelectedTabItem = selectSensorSettings
                        ? settingsWindow.tabProbeSettings
                        : settingsWindow.tabGeneralSettings;

                    // Open settings dialog
                    var dialogResult = settingsWindow.ShowDialog();

                    // Only an explicit false restores the formats; a null result keeps the
                    // changes.
                    if (dialogResult == false)
                    {
                        // SettingsWindow is closed without saving so restore the Selected state
                        formatHelper.RestoreExcelExportFormatSelectedState();
                    }
                }
            }
            catch (Exception)
            {
                // On any error with settings - we display a error and close the settings - hope for the best
                ShowCustomMessageBox(Strings.SettingsDialog_ErrorMessage, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        ///     Shows the update notification window.
        /// </summary>
        /// <param name="dataContext">The data context.</param>
        public static void ShowUpdateNotificationWindow(object dataContext)
        {
            var updateWindow = new UpgradeWindow(OwnerWindow) { DataContext = dataContext };
            updateWindow.ShowDialog();
        }

        public static void ShowErrorReportWindow()
        {
            var window = new ErrorReport(OwnerWindow){DataContext = new ErrorReportViewModel()};
            window.ShowDialog();
        }


        /// <summary>
        ///     Shows the connect to X2 dialog.
        /// </summary>
        public static string ShowConnectToX2Dialog(string address)
        {
            // No owner window is set. Address is null when the dialog was cancelled or closed.
            var window = new ConnectToX2Dialog(address);
            window.ShowDialog();
            return window.Address;
        }

        /// <summary>
        ///     Shows the custom message box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="buttons">The buttons.</param>
        /// <param name="customButtonNames">The custom button names.</param>
        public static CustomDialogResult ShowCustomMessageBox(string message, MessageBoxButtons buttons,
            string[] customButtonNames = null)
        {
            // Supplies the default title.
            return ShowCustomMessageBox(message, "SelvoDor View", buttons, customButtonNames);
        }

        /// <summary>
        ///     Shows the custom message box with an OK button.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        public static CustomDialogResult ShowCustomMessageBox(string message, string title)
        {
            return ShowCustomMessageBox(message, title, MessageBoxButtons.OK);
        }

        /// <summary>
        ///     Shows the custom message box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="title">The title.</param>
        /// <param name="buttons">The buttons.</param>
        /// <param name="customButtonNames">The custom button names.</param>
        public static CustomDialogResult ShowCustomMessageBox(string message, string title, MessageBoxButtons buttons,
            string[] customButtonNames = null, bool useGreyOnYesButton = false, CustomMessageBox.SignalClose signalClose = null)
        {
            // customButtonNames are applied only when their count matches the buttons shown: 1 for
            // OK, 2 for OKCancel and YesNo, 3 for YesNoCancel. Any other count keeps the default
            // captions.
            var customMessageBox = new CustomMessageBox
            {
                Title = title,
                Message = message
            };
            if (signalClose != null)
            {
                customMessageBox.UseSignalClose(signalClose);
            }

            switch (buttons)
            {
                case MessageBoxButtons.OK:
                    customMessageBox.buttonOk.Visibility = Visibility.Visible;

                    if (customButtonNames != null && customButtonNames.Length == 1)
                    {
                        customMessageBox.buttonOk.Content = customButtonNames[0];
                    }
                    break;

                case MessageBoxButtons.OKCancel:
                    customMessageBox.buttonOk.Visibility = Visibility.Visible;
                    customMessageBox.buttonCancel.Visibility = Visibility.Visible;

                    if (customButtonNames != null && customButtonNames.Length == 2)
                    {
                        customMessageBox.buttonOk.Content = customButtonNames[0];
                        customMessageBox.buttonCancel.Content = customButtonNames[1];
                    }
                    break;

                // AbortRetryIgnore and RetryCancel always throw NotSupportedException.
                case MessageBoxButtons.AbortRetryIgnore:
                    throw new NotSupportedException("The chosen button combination is not implemented.");

                case MessageBoxButtons.YesNoCancel:
                    // useGreyOnYesButton shows buttonGreyYes in place of buttonYes and also
                    // receives the first custom name.
                    if (useGreyOnYesButton)
                    {
                        customMessageBox.buttonGreyYes.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        customMessageBox.buttonYes.Visibility = Visibility.Visible;
                    }
                    customMessageBox.buttonNo.Visibility = Visibility.Visible;
                    customMessageBox.buttonCancel.Visibility = Visibility.Visible;

                    if (customButtonNames != null && customButtonNames.Length == 3)
                    {
                        if (useGreyOnYesButton)
                        {
                            customMessageBox.buttonGreyYes.Content = customButtonNames[0];
                        }
                        else
                        {
                            customMessageBox.buttonYes.Content = customButtonNames[0];
                        }
                        customMessageBox.buttonNo.Content = customButtonNames[1];
                        customMessageBox.buttonCancel.Content = customButtonNames[2];
                    }
                    break;

                case MessageBoxButtons.RetryCancel:
                    throw new NotSupportedException("The chosen button combination is not implemented.");

                case MessageBoxButtons.YesNo:
                    if (useGreyOnYesButton)
                    {
                        customMessageBox.buttonGreyYes.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        customMessageBox.buttonYes.Visibility = Visibility.Visible;
                    }
                    customMessageBox.buttonNo.Visibility = Visibility.Visible;

                    if (customButtonNames != null && customButtonNames.Length == 2)
                    {
                        if (useGreyOnYesButton)
                        {
                            customMessageBox.buttonGreyYes.Content = customButtonNames[0];
                        }
                        else
                        {
                            customMessageBox.buttonYes.Content = customButtonNames[0];
                        }
                        customMessageBox.buttonNo.Content = customButtonNames[1];
                    }

                    customMessageBox.buttonYes.Focus();
                    break;
                // Any other value sets no button visibility here.
                default:
                    break;
            }

            customMessageBox.MinWidth = 200;
            var dialogResult = customMessageBox.ShowDialog();

            // A false dialog result maps to Cancel whatever Result holds. WPF also returns false
            // when the window is closed without setting DialogResult.
            if (dialogResult.HasValue && !dialogResult.Value)
            {
                return CustomDialogResult.Cancel;
            }
            return customMessageBox.Result;
        }

        /// <summary>
        /// A measurement with a null ErrorName means the global error has cleared.
        /// </summary>
        private static void SessionControllerOnMeasurementsReceivedFromInstrumentGlobalError(Domain.Session.IMeasurement measurements)
        {
            // Close the globalError window when the error does not exist any more
            if (measurements.ErrorName == null)
            {
                CloseGlobalErrorWindow();
            }
        }
    }
}
