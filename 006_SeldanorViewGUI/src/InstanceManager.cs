/*
 * Hosts the WPF App inside the Visual Basic application framework so that, in single-instance
 * mode, a second launch is routed to the running process. OnStartup creates the App and runs it on
 * the calling thread, and returns only after it exits. OnStartupNextInstance hands the second
 * launch's file argument to the main window's view model. Two crash handlers share one lock. An
 * exception on the WPF dispatcher tries to save the domain state before shutting down, while one
 * on any other thread logs, warns and kills the process.
 */
using Microsoft.VisualBasic.ApplicationServices;
using Seldanor.View.GUI.ViewModels;
using Seldanor.View.GUI.Utilities;
using System.Windows;
using System.Windows.Threading;
using Seldanor.View.GUI.Dialogs;
using System;
using Seldanor.View.Domain;
using Seldanor.View.Domain.Utilities;

namespace Seldanor.View.GUI
{
    public sealed class InstanceManager : WindowsFormsApplicationBase
    {
        #region Fields

        private App app;
        /// <summary>
        /// Lock object taken by both exception handlers, so crashes on different threads log and
        /// show their dialogs one at a time.
        /// </summary>
        private readonly object mutex = new object();

        #endregion

        #region Constructors

        public InstanceManager(bool allowMultipleInstances)
        {
            IsSingleInstance = !allowMultipleInstances;
        }

        #endregion

        #region Methods

        /// <summary>
        /// InitializeComponent loads the App.xaml markup before the handlers are attached and Run
        /// is called, and app.Run blocks until the WPF app shuts down. Returning false tells the
        /// base class not to start its own run loop afterward.
        /// </summary>
        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {
            app = new App();
            app.InitializeComponent();
            app.DispatcherUnhandledException += AppDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            RsVLogger.InitializeLogFile();

            app.Run();

            return false;
        }

        /// <summary>
        /// Runs in the first instance when another launch happens while single-instance mode is on,
        /// and CommandLine holds the new launch's arguments. Without a main window, or when the
        /// view model is missing or its file I/O is busy, the launch is ignored and the window is
        /// not activated.
        /// </summary>
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            if (Application.Current.MainWindow == null) { return; }

            var mainWindowVM = Application.Current.MainWindow.DataContext as MainWindowViewModel;

            // No access to the MainWindowViewModel or MainWindowViewModel is busy
            if (mainWindowVM == null || mainWindowVM.Domain.FileIO.Busy)
            {
                return;
            }

            // Only the first argument is considered, and only if it names an existing file, so a
            // switch or a mode word opens nothing.
            if (HasValidFilePath(eventArgs.CommandLine))
            {
                string filePath = eventArgs.CommandLine[0];
                mainWindowVM.OpenExternallyLoadedFile(filePath);
            }

            base.OnStartupNextInstance(eventArgs);
            Application.Current.MainWindow.Activate();
        }

        private static bool HasValidFilePath(System.Collections.ObjectModel.ReadOnlyCollection<string> commandLine)
        {
            if (commandLine.Count <= 0)
                return false;

            string firstCommandLineArgument = commandLine[0];
            var isNullOrEmpty = string.IsNullOrEmpty(firstCommandLineArgument);
            var isValidFilePath = System.IO.File.Exists(firstCommandLineArgument);
            
            return !isNullOrEmpty && isValidFilePath;
        }


        /// <summary>
        /// No state is saved here; the process is killed as soon as the WinForms message box
        /// closes.
        /// </summary>
        private void CurrentDomainOnUnhandledException(object sender, System.UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            lock (mutex)
            {
                RsVLogger.Log("An unhandled exception has occured in an unknown thread with no ability to save the state for the crash recovery." + Environment.NewLine + "Forcing exit.", (Exception)unhandledExceptionEventArgs.ExceptionObject);
                System.Windows.Forms.MessageBox.Show(Seldanor.View.Language.Strings.Error_ProgramTerminating, Seldanor.View.Language.Strings.Error_CriticalError);
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }

        private void AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            lock (mutex)
            {
                // Marking the exception handled stops WPF from ending the process at once, so the
                // code below can save state and shut down in order, or keep running in the
                // clipboard case.
                e.Handled = true;

                // This error can occasionally happen when clipboard cannot be opened,
                // because another application is holding it.
                if (e.Exception is System.Runtime.InteropServices.COMException COMErr && COMErr.ErrorCode == (-2147221040))
                {
                    DialogManager.ShowCustomMessageBox(Seldanor.View.Language.Strings.Error_CouldNotOpenClipBoard, Seldanor.View.Language.Strings.Error_Title);
                    RsVLogger.Log(e.Exception.Message, e.Exception);
                    // Returning here leaves the app running after the message; every other
                    // exception ends in shutdown.
                    return;
                }
                else
                {
                    //When the main window has been registered and has managed to create a viewmodel assume
                    //that application is in such a state that we can attempt to save the state. If we cannot
                    //attempt it we need to fire out crashing.
                    if (app.MainWindow != null)
                    {
                        var mainWindow = (MainWindow)(app.MainWindow);
                        if (mainWindow.VmMainWindow != null)
                        {
                            IDomain domain = ((MainWindow)app.MainWindow).VmMainWindow.Domain;
                            RsVLogger.Log("An unhandled exception has occured in the main thread with the ability to save the state for the crash recovery.");
                            RsVLogger.Log(e.Exception.Message, e.Exception);

                            // SaveState runs before Dispose, so the state is written while the
                            // domain is still usable.
                            domain.SaveState();
                            domain.Dispose();
                        }
                        else
                        {
                            RsVLogger.Log("An unhandled exception has occured in the main thread with no ability to save the state for the crash recovery.", e.Exception);
                        }
                    }

                    try
                    {
                        DialogManager.ShowCustomMessageBox(Seldanor.View.Language.Strings.Error_ProgramTerminating, Seldanor.View.Language.Strings.Error_CriticalError);
                    }
                    catch (Exception)
                    {
                        // Fail at safe mode
                        System.Windows.Forms.MessageBox.Show(Seldanor.View.Language.Strings.Error_ProgramTerminating, Seldanor.View.Language.Strings.Error_CriticalError);
                    }
                }

                RsVLogger.Log("-------------Invoking shutdown on the app's dispatcher.----------------");
                // Stops the dispatcher, which ends app.Run in OnStartup and with it the
                // application.
                app.Dispatcher.InvokeShutdown();
            }
        }

        #endregion
    }


}
