/*
 * Hosts a welcome screen and a session screen, accepts dropped .rsv/.x2v files, and turns window
 * messages, splitter drags, state changes, session removal and leaving the welcome screen into the
 * single WindowWasResized event. The constructor shows the splash, restores stored placement,
 * creates the view model and wires the events. MainWindowLoaded keeps the splash up for about
 * three seconds, then opens a file given at startup, offers recovery of a previous state, or shows
 * the welcome screen, and hooks WndProc. Floating document windows get the same hook once their
 * controls exist. Key presses go to the selected session's chart and measurement views, and
 * updatingFocus carries state from key-down to key-up.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.GUI.Dialogs;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.GUI.ViewModels;
using Seldanor.View.Language;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;

namespace Seldanor.View.GUI
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by OnKeyDown when an Up/Down key was forwarded to the measurement view and cleared
        /// by OnKeyUp, so the matching key-up is not forwarded a second time.
        /// </summary>
        private bool updatingFocus;

        /// <summary>
        /// Name of the environment variable whose value is the folder that virtual files dropped
        /// through FileGroupDescriptor are written to.
        /// </summary>
        private const string myTemporaryFolderVariable = "TMP";
        /// <summary>
        /// Taken in the constructor; MainWindowLoaded measures from it to keep the splash visible
        /// for at least 3000 ms in total.
        /// </summary>
        private readonly DateTime startTime;
        /// <summary>
        /// Shown at the start of the constructor without auto-close, so it stays until
        /// MainWindowLoaded closes it explicitly.
        /// </summary>
        private readonly SplashScreen mySplashScreen = new SplashScreen("..\\Resources\\SplashScreen.png");
        /// <summary>
        /// True between WM_ENTERSIZEMOVE and WM_EXITSIZEMOVE; WndProc uses it to hold back
        /// WM_REGISTERED_MESSAGE notifications during a mouse drag, leaving one notification at the
        /// end of the drag.
        /// </summary>
        private bool myWindowIsRezisingByMouse;

        /// <summary>
        /// Window-message identifiers that WndProc switches on.
        /// </summary>
        private const int WM_WINDOWPOSCHANGED = 0x0047;
        private const int WM_SYSCOMMAND = 0x0112;
        private const int WM_ENTERSIZEMOVE = 0x0231;
        private const int WM_EXITSIZEMOVE = 0x0232;
        private const int WM_REGISTERED_MESSAGE = 0xC244;
        /// <summary>
        /// wParam values of WM_SYSCOMMAND that WndProc treats as maximize or restore; each is
        /// compared with the full 64-bit value of wParam.
        /// </summary>
        private const long SC_MAXIMIZE = 0xF030;
        private const long SC_MAXIMIZE_CAPTION = 0xF032;
        private const long SC_RESTORE = 0xF120;
        private const long SC_RESTORE_CAPTION = 0xF122;

        /// <summary>
        /// Created in the constructor and set as DataContext; session, domain and recovery state
        /// are all reached through it.
        /// </summary>
        public MainWindowViewModel VmMainWindow { get; set; }
        /// <summary>
        /// These static commands are recreated each time a window is constructed; only ExitCommand
        /// is bound here, to ExitApplication.
        /// </summary>
        public static RoutedCommand PresentViewFull { get; private set; }
        public static RoutedCommand PresentViewCompact { get; private set; }
        public static RoutedCommand ExitCommand { get; private set; }

        /// <summary>
        /// Raised after window resizes, maximize or restore, Windows-key moves, splitter drags,
        /// removal of a session and leaving the welcome screen, as well as on request through
        /// TrigMainWindowRescale.
        /// </summary>
        public event Action WindowWasResized;

        public MainWindow()
        {
            // Non-auto-closing, topmost splash, shown before InitializeComponent so it covers the
            // XAML load.
            mySplashScreen.Show(false, true);
            startTime = DateTime.Now;
            Loaded += MainWindowLoaded;

            InitializeComponent();

            // Restores the placement that OnClosing stores through the same WindowsStateKeeper
            // type.
            new WindowsStateKeeper().UseStoredState(this);

            // Dragging and drop from file view
            AllowDrop = true;
            DragEnter += OnDragEnter;
            Drop += OnDrop;

            VmMainWindow = new MainWindowViewModel(Dispatcher);
            DataContext = VmMainWindow;

            // In Pink startup mode the background comes from the pinkEdition resource and the
            // debug menu is shown; FindResource throws if that key cannot be found.
            if (((App)Application.Current).CurrenStartupMode == App.StartupMode.Pink)
            {
                Background = (System.Windows.Media.Brush) FindResource("pinkEdition");
                menuDebug.Visibility = Visibility.Visible;
            }

            ExitCommand = new RoutedCommand();
            PresentViewCompact = new RoutedCommand();
            PresentViewFull = new RoutedCommand();
            CommandBindings.Add(new CommandBinding(ExitCommand, ExitApplication));

            // The view model decides when to switch screens; these handlers only swap the
            // visibility of the two screens.
            VmMainWindow.LeavingWelcomeScreen += VmMainWindowOnLeavingWelcomeScreen;
            VmMainWindow.EnteringWelcomeScreen += VmMainWindowEnteringWelcomeScreen;

            // Domain progress percentages are passed straight to ProgressManager, which
            // RecoverPreviousState opens.
            VmMainWindow.Domain.ProgressChanged += DomainOnProgressChanged;

            // Newly floated documents are hooked into WndProc, and closing a session raises a
            // resize.
            dockingManager.Layout.FloatingWindows.CollectionChanged += FloatingWindowsCollectionChanged;
            VmMainWindow.VmSessions.CollectionChanged += VmSessionsCollectionChanged;

            // A splitter drag changes pane sizes without resizing the window, so it raises the
            // event directly.
            dockingManager.SplitterDragCompleted += (sender, args) => { WindowWasResized?.Invoke(); };
        }

        /// <summary>
        /// Lets other code raise the same notification that a real resize would.
        /// </summary>
        public void TrigMainWindowRescale()
        {
            WindowWasResized?.Invoke();
        }

        /// <summary>
        /// Handles two sources: ordinary files (FileDrop), whose first path is passed on as it is
        /// when it contains .rsv or .x2v, and virtual files (FileGroupDescriptor plus
        /// FileContents), whose name is read from the descriptor and whose bytes are copied into
        /// the TMP folder before that copy's path goes to the view model. Setting FileNameDragDrop
        /// is how a drop reaches the view model; exceptions are logged and swallowed.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
                {
                    var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                    if (fileNames.Length > 0)
                    {
                        // Only the first of several dropped files is considered; the rest are
                        // ignored.
                        if (fileNames[0].Contains(".rsv") || fileNames[0].Contains(".x2v")) // only handle rsv/x2v files
                            VmMainWindow.FileNameDragDrop = fileNames[0];
                    }
                }
                else if (e.Data.GetDataPresent("FileGroupDescriptor"))
                {
                    //building filename string
                    Stream streamDescriptor = (Stream)e.Data.GetData("FileGroupDescriptor");

                    //reading stream
                    byte[] filenameAsByte = new byte[512];
                    // Up to 512 bytes of the descriptor are read; the loop below stops at the
                    // first zero byte after offset 76.
                    int count = streamDescriptor.Read(filenameAsByte, 0, 512);

                    StringBuilder strbFilename = new StringBuilder("");

                    //bytes from 76 are filename, loop until 0 (that's the end of filename)
                    for (int j = 76; filenameAsByte[j] != 0; j++)
                    {
                        // Each byte becomes the char with the same code, e.g. 0x41 gives 'A', so
                        // the name is read at one byte per character.
                        strbFilename.Append(Convert.ToChar(filenameAsByte[j]));
                    }

                    streamDescriptor.Close();

                    // keep only the name part so the file is always written into the temporary folder
                    string droppedName = Path.GetFileName(strbFilename.ToString());
                    // GetFileName strips any directory part, e.g. "x\\y\\data.rsv" gives
                    // "data.rsv", so the copy lands directly in the temp folder; an empty name or
                    // "." or ".." names no file, and the drop ends with a log entry.
                    if (string.IsNullOrEmpty(droppedName) || droppedName == "." || droppedName == "..")
                    {
                        RsVLogger.Log("File was not created!");
                        return;
                    }

                    // The target is the TMP value with a backslash added, followed by the dropped
                    // name.
                    string path = Environment.GetEnvironmentVariable(myTemporaryFolderVariable) + "\\";
                    string fileName = path + droppedName;

                    //get content of dragged file
                    MemoryStream stream = (MemoryStream)e.Data.GetData("FileContents", true);

                    //write file
                    byte[] fileBytes = new byte[stream.Length];
                    // The stream is rewound before its whole length is read; FileMode.Create below
                    // overwrites any file of the same name.
                    stream.Position = 0;
                    int res = stream.Read(fileBytes, 0, (int)stream.Length);
                    FileStream newFile = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                    newFile.Write(fileBytes, 0, fileBytes.Length);

                    //clean up
                    newFile.Close();
                    newFile.Dispose();
                    stream.Close();
                    stream.Dispose();

                    // Check if file exists
                    FileInfo fileInfo = new FileInfo(fileName);

                    // Only a file that exists after writing is handed to the view model; otherwise
                    // the drop is only logged.
                    if (fileInfo.Exists)
                    {
                        VmMainWindow.FileNameDragDrop = fileName;
                    }
                    else
                    {
                        RsVLogger.Log("File was not created!");
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure in any step, including the casts of the dropped data, is logged and
                // not rethrown, so a failed drop leaves FileNameDragDrop unchanged.
                RsVLogger.Log(exception.Message, exception);
            }
        }

        /// <summary>
        /// Sets the drag cursor with the same two checks as OnDrop: Copy when the first FileDrop
        /// path or the descriptor name contains .rsv or .x2v, otherwise None. Nothing is written
        /// here, and when neither format is present Effects is left as it was.
        /// </summary>
        private static void OnDragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (fileNames.Length > 0)
                {
                    e.Effects = fileNames[0].Contains(".rsv") || fileNames[0].Contains(".x2v")
                                    ? DragDropEffects.Copy
                                    : DragDropEffects.None;
                }
            }
            else if (e.Data.GetDataPresent("FileGroupDescriptor"))
            {
                //building filename string
                Stream streamDescriptor = (Stream)e.Data.GetData("FileGroupDescriptor");

                //reading stream
                byte[] filenameAsByte = new byte[512];
                int count = streamDescriptor.Read(filenameAsByte, 0, 512);

                StringBuilder strbFilename = new StringBuilder("");

                //bytes from 76 are filename, loop until 0 (that's the end of filename)
                for (int j = 76; filenameAsByte[j] != 0; j++)
                    strbFilename.Append(Convert.ToChar(filenameAsByte[j]));

                streamDescriptor.Close();

                // A zero byte at offset 76 gives an empty name, which leaves Effects unchanged.
                if (strbFilename.Length > 0)
                    e.Effects = strbFilename.ToString().Contains(".rsv") || strbFilename.ToString().Contains(".x2v")
                                    ? DragDropEffects.Copy
                                    : DragDropEffects.None;
            }
        }

        /// <summary>
        /// For each new floating model, a background task polls every 100 ms until the docking
        /// manager has created the matching control, then marshals the hook-up to the UI thread.
        /// The WndProc hook lets the floating window raise resize notifications; the Closing
        /// handler removes it again, and the MouseLeave handler runs once.
        /// </summary>
        void FloatingWindowsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals carry no NewItems and need no setup.
            if (e.NewItems == null)
            {
                return;
            }

            // foreach casts each new item to LayoutDocumentFloatingWindow and throws for any other
            // type.
            foreach (LayoutDocumentFloatingWindow layoutDocumentFloatingWindow in e.NewItems)
            {
                Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        // The control is created after its model is added, so it may not exist yet
                        // on the first passes.
                        var layoutDocumentFloatingWindowControl = dockingManager.FloatingWindows.FirstOrDefault(it => it.Model == layoutDocumentFloatingWindow);
                        if (layoutDocumentFloatingWindowControl == null)
                        {
                            // The loop only ends once the control is found.
                            Thread.Sleep(100);
                            continue;
                        }
                        // The handlers, handle and hook are set up on the UI thread, where the
                        // window was created.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            layoutDocumentFloatingWindowControl.MouseLeave += LayoutFloatingWindowControlMouseLeave;
                            layoutDocumentFloatingWindowControl.Closing += LayoutFloatingWindowControlClosing;
                            HwndSource.FromHwnd(new WindowInteropHelper(layoutDocumentFloatingWindowControl).Handle).AddHook(WndProc);
                        }));

                        // One hook-up per floating window, then the task ends.
                        break;
                    }
                });
            }
        }

        /// <summary>
        /// Only removals raise a resize; additions, moves and resets are ignored.
        /// </summary>
        private void VmSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Remove)
            {
                return;
            }

            WindowWasResized?.Invoke();
        }

        /// <summary>
        /// Undoes the setup from FloatingWindowsCollectionChanged, so the closed window's messages
        /// no longer reach WndProc.
        /// </summary>
        void LayoutFloatingWindowControlClosing(object sender, CancelEventArgs e)
        {
            var layoutFloatingWindowControl = (LayoutFloatingWindowControl)sender;
            layoutFloatingWindowControl.Closing -= LayoutFloatingWindowControlClosing;
            HwndSource.FromHwnd(new WindowInteropHelper(layoutFloatingWindowControl).Handle).RemoveHook(WndProc);
        }

        /// <summary>
        /// Runs once per floating window: on the first mouse leave it detaches itself, makes the
        /// session's connectedSystemsPanel focusable and queues keyboard focus to it. The cast
        /// chain expects the floating window's root document content to be a SessionViewModel; any
        /// exception is written to the console.
        /// </summary>
        private void LayoutFloatingWindowControlMouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                var layoutDocumentFloatingWindowControl = (LayoutDocumentFloatingWindowControl)sender;
                layoutDocumentFloatingWindowControl.MouseLeave -= LayoutFloatingWindowControlMouseLeave;
                var sessionViewModel = (SessionViewModel)((LayoutDocumentFloatingWindow)(((LayoutFloatingWindowControl)layoutDocumentFloatingWindowControl).Model)).RootDocument.Content;
                sessionViewModel.View.connectedSystemsPanel.Focusable = true;
                Dispatcher.BeginInvoke(new Action(() => { Keyboard.Focus(sessionViewModel.View.connectedSystemsPanel); }));
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// Entering the welcome screen raises no resize, unlike leaving it below, where the session
        /// screen becomes visible again.
        /// </summary>
        private void VmMainWindowEnteringWelcomeScreen()
        {
            sessionScreen.Visibility = Visibility.Hidden;
            welcomeScreen.Visibility = Visibility.Visible;
        }

        private void VmMainWindowOnLeavingWelcomeScreen()
        {
            sessionScreen.Visibility = Visibility.Visible;
            welcomeScreen.Visibility = Visibility.Hidden;
            WindowWasResized?.Invoke();
        }

        /// <summary>
        /// Sleeps on the UI thread so the splash shows for at least 3000 ms after construction;
        /// e.g. Loaded at 1200 ms sleeps 1800 ms, and Loaded at 3500 ms gives a negative span and
        /// no sleep. The finally block activates the window and adds the WndProc hook even after
        /// the early return for a startup file.
        /// </summary>
        private void MainWindowLoaded(object sender, RoutedEventArgs args)
        {
            var timeNow = DateTime.Now;
            var leftSpanInSplash = 3000d - (timeNow - startTime).TotalMilliseconds;
            if (leftSpanInSplash > 0)
            {
                Thread.Sleep((int)leftSpanInSplash);
            }

            mySplashScreen.Close(TimeSpan.Zero);

            try
            {
                // A file given at startup in Normal mode wins over recovery: stored previous
                // states are deleted without asking, the session screen is shown and the file is
                // opened.
                if (ShouldOpenExternallyLoadedFile())
                {
                    RemovePreviousStates();
                    VmMainWindowOnLeavingWelcomeScreen();
                    VmMainWindow.OpenExternallyLoadedFile(GetFileName());
                    return;
                }

                // check if any files are present indicating an improper closing of the application, and show dialog if true.
                if (VmMainWindow.Domain.PreviousStateExists())
                {
                    // The dialog is queued, so it appears after Loaded completes and the welcome
                    // screen is shown. Open (Yes) recovers, Delete (No) removes the stored states,
                    // and Skip (Cancel) leaves them for the next start.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CustomDialogResult result = DialogManager.ShowCustomMessageBox(Strings.AutoRecovery_Message, Strings.AutoRecovery_Title, System.Windows.Forms.MessageBoxButtons.YesNoCancel, new string[] { Strings.AutoRecovery_Open, Strings.AutoRecovery_Delete, Strings.AutoRecovery_Skip }, false);
                        if (result == CustomDialogResult.Yes)
                        {
                            RecoverPreviousState();
                        }
                        else if (result == CustomDialogResult.No)
                        {
                            RemovePreviousStates();
                        }
                    }));
                }

                // Reached whether or not a recovery dialog is queued.
                VmMainWindowEnteringWelcomeScreen();
            }
            finally
            {
                Activate();

                // The window handle exists once loaded, so the hook is added here.
                var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                source.AddHook(WndProc);
            }
        }

        /// <summary>
        /// Only raises WindowWasResized: it never sets handled and always returns zero, so each
        /// message still gets its normal processing. Floating windows share this procedure, and
        /// with it the myWindowIsRezisingByMouse flag.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_ENTERSIZEMOVE:
                    myWindowIsRezisingByMouse = true;
                    break;
                /*
                          * =========================================================================
                          * WM_EXITSIZEMOVE
                          *
                          * Window was resized using the mouse.
                          * =========================================================================
                          */
                case WM_EXITSIZEMOVE:
                    // One notification for the whole mouse drag, raised before the flag is
                    // cleared.
                    WindowWasResized?.Invoke();
                    myWindowIsRezisingByMouse = false;
                    break;
                case WM_REGISTERED_MESSAGE:
                    // Held back during a mouse drag of a non-maximized window and raised
                    // otherwise; a maximized window always raises it.
                    if (!myWindowIsRezisingByMouse || WindowState == WindowState.Maximized)
                    {
                        WindowWasResized?.Invoke();
                    }

                    break;
                // Window moved or resized while a Windows key is held down
                case WM_WINDOWPOSCHANGED:
                    // Covers Windows-key moves such as snapping, which do not go through the mouse
                    // size-move loop.
                    if (Keyboard.IsKeyDown(Key.LWin) || Keyboard.IsKeyDown(Key.RWin))
                    {
                        WindowWasResized?.Invoke();
                    }

                    break;
                // Window maximized or restored from the system menu or by double-clicking the caption
                case WM_SYSCOMMAND:
                    if (wParam.ToInt64() == SC_MAXIMIZE ||
                        wParam.ToInt64() == SC_MAXIMIZE_CAPTION ||
                        wParam.ToInt64() == SC_RESTORE ||
                        wParam.ToInt64() == SC_RESTORE_CAPTION)
                    {
                        WindowWasResized?.Invoke();
                    }

                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// True only when a non-empty file name was given at startup and the application runs in
        /// Normal mode.
        /// </summary>
        private static bool ShouldOpenExternallyLoadedFile()
        {
            if (string.IsNullOrEmpty(GetFileName()) || AbnormalStartup())
            { 
               return false;
            }
            return true;
        }

        private static bool AbnormalStartup()
        {
            var app = Application.Current as App;
            // No App instance, or any mode other than Normal (Pink included), counts as abnormal.
            return app == null || app.CurrenStartupMode != App.StartupMode.Normal;
        }

        private static string GetFileName()
        {
            // A missing or null "ArbitraryArgName" property gives an empty string.
            return Application.Current.Properties["ArbitraryArgName"]?.ToString() ?? string.Empty;
        }

        private void RemovePreviousStates()
        {
            if (PreviousStateExist() == false)
                return;

            VmMainWindow.Domain.RemovePreviousState();
        }

        private bool PreviousStateExist()
        {
            return VmMainWindow.Domain.PreviousStateExists();
        }

        /// <summary>
        /// Both domain events are subscribed before recovery starts so neither outcome is missed;
        /// each handler unsubscribes both, so one attempt produces one outcome. The progress
        /// display opened here is closed by whichever handler runs.
        /// </summary>
        private void RecoverPreviousState()
        {
            VmMainWindow.Domain.ErrorOccurred += ErrorOccurredOnCrashRecovery;
            VmMainWindow.Domain.TaskCompleted += CrashRecoveryTaskCompleted;

            VmMainWindow.Domain.RecoverPreviousState();

            // Give response that splashscreen will show waiting cursor
            ProgressManager.Show(this, Strings.MainWindow_Recovering_previous_state, false, false, true);
        }

        /// <summary>
        /// For each recovered session it creates a controller, starts the session, adds its
        /// measurements, selects the last one and marks the session dirty, with BulkMode on in
        /// between. The first failure logs, shows an error and skips the remaining sessions. Stored
        /// states are then removed whatever the result, the session screen is shown, and the
        /// success message appears only when no session failed.
        /// </summary>
        private void CrashRecoveryTaskCompleted()
        {
            VmMainWindow.Domain.ErrorOccurred -= ErrorOccurredOnCrashRecovery;
            VmMainWindow.Domain.TaskCompleted -= CrashRecoveryTaskCompleted;
            var recovered = true;
            foreach (Session recoveredSession in VmMainWindow.Domain.RecoveredSessions)
            {
                try
                {
                    VmMainWindow.Domain.SessionsHandler.AddSessionController(string.Empty);
                    // Gives the UI time to build the session view model before SessionController
                    // is used.
                    WaitForSessionVm();

                    VmMainWindow.Domain.SessionController.BulkMode = true;
                    try
                    {
                        VmMainWindow.Domain.SessionController.StartNewSession(recoveredSession, string.Empty);
                        WaitForSessionVm();

                        // Add measurements and connected systems to the session
                        VmMainWindow.Domain.SessionController.AddSessionMeasurementsWithProgress(recoveredSession);
                        VmMainWindow.Domain.SessionController.SelectLastMeasurement();
                        // Dirty, so closing asks to save the recovered data.
                        VmMainWindow.Domain.SessionController.SessionDirty = true;
                    }
                    finally
                    {
                        // BulkMode is reset even when adding measurements throws.
                        VmMainWindow.Domain.SessionController.BulkMode = false;
                    }
                }
                catch (Exception exception)
                {
                    ProgressManager.Close();

                    RsVLogger.Log(exception.Message, exception);

                    DialogManager.ShowCustomMessageBox(
                        Strings.MainWindow_Could_not_recover_the_previous_state_,
                        Strings.Error_UnknownErrorOccurred,
                        System.Windows.Forms.MessageBoxButtons.OK);
                    recovered = false;
                    break; // Dont allow recovery of next session
                }
            }

            // Removed after a failure too, so a failed recovery is not offered again at the next
            // start.
            RemovePreviousStates();

            ProgressManager.Close();
            VmMainWindowOnLeavingWelcomeScreen();

            if (recovered)
            {
                DialogManager.ShowCustomMessageBox(Strings.MainWindow_Successfully_recovered_session, System.Windows.Forms.MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Sleeps 200 ms, then processes the messages queued on the current thread so pending UI
        /// work runs before recovery continues.
        /// </summary>
        private static void WaitForSessionVm()
        {
            Thread.Sleep(200); // Have to let the Gui catch up...
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Unlike the completion path, the stored previous states are kept here.
        /// </summary>
        private void ErrorOccurredOnCrashRecovery(Exception exception, string message)
        {
            VmMainWindow.Domain.ErrorOccurred -= ErrorOccurredOnCrashRecovery;
            VmMainWindow.Domain.TaskCompleted -= CrashRecoveryTaskCompleted;
            ProgressManager.Close();

            RsVLogger.Log(message, exception);

            DialogManager.ShowCustomMessageBox(message, Strings.Error_UnknownErrorOccurred, System.Windows.Forms.MessageBoxButtons.OK);
        }

        /// <summary>
        /// Every key goes to the selected session's chart panel first. Up/Down go to the
        /// measurement view unless the menu has keyboard focus, the instrument list is open or a
        /// multi-line notes box is focused, and they then set updatingFocus. PageDown (Next),
        /// PageUp (Prior) and Delete are forwarded under the same menu and instrument-list checks
        /// but without the notes check. Exceptions go to the console.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            try
            {
                VmMainWindow.SelectedSession?.View?.chartPanel?.OnKeyDown(e);
                var isUpDownKeysForNotesEditing = IsUpDownKeysForNotesEditing();

                if ((e.Key == Key.Up || e.Key == Key.Down) && !_menu.IsKeyboardFocusWithin && !VmMainWindow.InstrumentListOpened && !isUpDownKeysForNotesEditing)
                {
                    VmMainWindow.SelectedSession?.VmMeasurementView.MeasurementView.OnKeyAny(this, e);
                    updatingFocus = true;
                }

                if ((e.Key == Key.Next || e.Key == Key.Prior || e.Key == Key.Delete) && !_menu.IsKeyboardFocusWithin && !VmMainWindow.InstrumentListOpened)
                {
                    VmMainWindow.SelectedSession?.VmMeasurementView.MeasurementView.OnKeyAny(this, e);
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }

        }

        /// <summary>
        /// An Up/Down key-up is forwarded only when its key-down was not, e.g. when focus moved
        /// between the two; updatingFocus is cleared after each qualifying key-up.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            try
            {
                VmMainWindow.SelectedSession?.View?.chartPanel?.OnKeyUp(e);
                bool isUpDownKeysForNotesEditing = IsUpDownKeysForNotesEditing();

                if ((e.Key == Key.Up || e.Key == Key.Down) && !_menu.IsKeyboardFocusWithin && !VmMainWindow.InstrumentListOpened && !isUpDownKeysForNotesEditing)
                {
                    if (!updatingFocus) // no need to poll for updates if focus changed by arrow keys
                    {
                        VmMainWindow.SelectedSession?.VmMeasurementView.MeasurementView.OnKeyAny(this, e);
                    }
                    updatingFocus = false;
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }

        }

        /// <summary>
        /// True only when the focused element is a TextBox named "_notesTextBox" holding more than
        /// one line, so that arrows move the caret there instead of the measurement selection.
        /// </summary>
        private static bool IsUpDownKeysForNotesEditing()
        {
            var focusedElement = Keyboard.FocusedElement;
            //check if notes has focus
            if ((focusedElement as TextBox)?.Name != "_notesTextBox")
                return false;
            //check if notes text have more lines
            return (focusedElement as TextBox)?.LineCount > 1;
        }

        /// <summary>
        /// Placement is stored before the save check, so a cancelled close still stores it. If
        /// PerformSaveCheck returns false the close is cancelled; otherwise the view model is
        /// disposed.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            var stateKeeper = new WindowsStateKeeper();
            stateKeeper.StoreCurrentState(this);

            if (VmMainWindow.PerformSaveCheck() == false)
            {
                e.Cancel = true;
            }
            else
            {
                VmMainWindow.Dispose();
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Minimize, maximize and restore raise a resize here as well as through WndProc.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);

            WindowWasResized?.Invoke();
        }

        private void ExitApplication(object sender, ExecutedRoutedEventArgs e)
        {
            // Goes through OnClosing, so the save check still applies.
            Close();
        }

        private static void DomainOnProgressChanged(int percentage)
        {
            ProgressManager.SetProgress(percentage);
        }

        /// <summary>
        /// On deactivation it clears KeepOpen on the selected session's connectedSystemsPanel and
        /// marks that panel deactivated, only when the panel is not already marked.
        /// </summary>
        private void OnDeactivated(object sender, EventArgs e)
        {
            if (VmMainWindow.SelectedSession != null)
            {
                if (VmMainWindow.SelectedSession.View != null)
                {
                    if (!VmMainWindow.SelectedSession.View.connectedSystemsPanel.ApplicationDeactivated)
                    {
                        VmMainWindow.SelectedSession.View.connectedSystemsPanel.KeepOpen = false;
                        VmMainWindow.SelectedSession.View.connectedSystemsPanel.ApplicationDeactivated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the panel's deactivated flag and focuses the main window; exceptions go to the
        /// console.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            try
            {
                if (VmMainWindow.SelectedSession != null)
                {
                    if (VmMainWindow.SelectedSession.View != null)
                    {
                        VmMainWindow.SelectedSession.View.connectedSystemsPanel.ApplicationDeactivated = false;

                        Application.Current.MainWindow.Focus();// Gets rid of Exception popups because of main window not having focus
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }
    }
}
