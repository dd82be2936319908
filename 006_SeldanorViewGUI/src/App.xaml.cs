/*
 * Keeps up to five recently opened .rsv and .x2v files and mirrors them in menu items and in a
 * Windows taskbar jump list. OnStartup reads the command-line arguments, loads the saved list,
 * builds both views and applies the jump list. After that, RecentFileOpened moves or adds a path
 * across the queue, the menu and the jump list, and EnqueueRecentPath rewrites the saved file each
 * time. The queue keeps the oldest path first, while the menu and the jump list show the newest
 * first. Choosing a menu item raises OpenRecentFileRequested with that item's full path.
 */
using Seldanor.View.GUI.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using Seldanor.View.GUI.Dialogs;
using Seldanor.View.GUI.ViewModels;
using Seldanor.View.Domain;
using Seldanor.View.Domain.Utilities;

namespace Seldanor.View.GUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region Fields

        /// <summary>
        /// Set in OnStartup from the first command-line argument; it stays Normal unless that
        /// argument is the pink edition argument or "special".
        /// </summary>
        public StartupMode CurrenStartupMode = StartupMode.Normal;

        /// <summary>
        /// Written under userStoragePath as plain text, one path per line, by File.WriteAllLines,
        /// and read back by File.ReadAllLines.
        /// </summary>
        private const string recentFileListFileName = "RecentFileList.bin";
        /// <summary>
        /// One cap shared by the queue, the menu collection and the jump list; the oldest entries
        /// are dropped first.
        /// </summary>
        private const int maxRecentFiles = 5;
        private readonly string userStoragePath;
        private readonly string applicationPath;
        /// <summary>
        /// Writable backing collection of RecentFileListMenus; index 0 holds the newest file.
        /// </summary>
        private ObservableCollection<MenuItem> recentFileListMenus;
        #endregion
        #region Properties

        /// <summary>
        /// Refers to the same queue object as recentFilePaths once OnStartup has run, so later
        /// enqueues and trims show through it.
        /// </summary>
        public Queue<string> RecentFilePaths { get; private set; }
        public ReadOnlyObservableCollection<MenuItem> RecentFileListMenus { get; private set; }
        #endregion
        /// <summary>
        /// Raised by the command of every recent-file menu item with that item's full path; it is
        /// not raised for an empty path or when no handler is attached.
        /// </summary>
        public event EventHandler<FilePathEventArgs> OpenRecentFileRequested;

        #region Inner Classes

        public enum StartupMode
        {
            ExternalFileOpen,
            Normal,
            Pink,
            Special
        }

        public sealed class FilePathEventArgs : EventArgs
        {
            #region Fields

            private readonly string myPath;
            #endregion

            #region Properties

            public string Path => myPath;
            #endregion

            #region Constructors

            public FilePathEventArgs(string path)
            {
                myPath = path;
            }
            #endregion
        }
        #endregion
        /// <summary>
        /// Created in OnStartup before any menu item exists, because each item copies this field's
        /// value into its Command when it is built.
        /// </summary>
        private RelayCommand recentFileListCommand;
        private JumpList jumpList;
        /// <summary>
        /// Null until OnStartup runs, so EnqueueRecentPath and RecentFileOpened need OnStartup to
        /// have run first.
        /// </summary>
        private Queue<string> recentFilePaths;

        public App()
        {
            userStoragePath = AssemblyInfoRetriever.GetUserStoragePath();
            // Jump tasks relaunch this executable with the chosen path as the argument.
            applicationPath = Assembly.GetExecutingAssembly().Location;
        }
        /// <summary>
        /// Moves an accepted path to the newest end and saves the whole queue. With [a,b,c,d,e] (a
        /// oldest), enqueuing c gives [a,b,d,e,c] and enqueuing f gives [b,c,d,e,f]. A rejected
        /// path leaves both the queue and the file untouched.
        /// </summary>
        public void EnqueueRecentPath(string path)
        {
            if (!IsValidRsViewFilePath(path)) return;

            if (recentFilePaths.Contains(path))
                RemoveItemFromQueue(path);

            AddRecentPath(path);

            SaveRecentFilePaths(recentFilePaths);
        }

        /// <summary>
        /// Accepts only non-empty paths ending in .rsv or .x2v; EndsWith is called without a
        /// comparison option, so the check is case-sensitive and "A.RSV" is rejected.
        /// </summary>
        private static bool IsValidRsViewFilePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;

            return path.EndsWith(".rsv") ||
                   path.EndsWith(".x2v");
        }


        /// <summary>
        /// Queue has no remove operation, so the queue is drained into a list and refilled in the
        /// same order without any element equal to item; refilling goes through AddRecentPath,
        /// which keeps the cap.
        /// </summary>
        private void RemoveItemFromQueue(string item)
        {
            var temp = new List<string>();

            while (recentFilePaths.Count > 0)
            {
                var path = recentFilePaths.Dequeue();
                temp.Add(path);
            }

            temp.Where(x => !x.Equals(item)).ToList().ForEach(AddRecentPath);
        }
        /// <summary>
        /// Appends at the newest end, then dequeues from the oldest end until at most
        /// maxRecentFiles remain, so a sixth path evicts the first one enqueued.
        /// </summary>
        private void AddRecentPath(string path)
        {
            recentFilePaths.Enqueue(path);
            while (recentFilePaths.Count > maxRecentFiles)
                recentFilePaths.Dequeue();
        }

        /// <summary>
        /// Updates the queue first, then brings the menu and the jump list in line with it: an
        /// entry already shown moves to position 0, and a missing one is created there. Menu items
        /// are matched on CommandParameter and jump tasks on the quoted path, both ignoring case.
        /// Apply comes last because jump list edits reach the taskbar only when applied.
        /// </summary>
        public void RecentFileOpened(string path)
        {
            EnqueueRecentPath(path);

            // True for every path EnqueueRecentPath accepted, since the path just added sits at
            // the newest end and is not evicted; the else branch runs only for a rejected path.
            if (recentFilePaths.Contains(path))
            {
                var item = jumpList.JumpItems.OfType<JumpTask>()
                    .FirstOrDefault(it => string.Compare(it.Arguments, "\"" + path + "\"", StringComparison.OrdinalIgnoreCase) == 0);

                // Removing a null item does nothing, and when no matching task exists a new one is
                // inserted in its place.
                jumpList.JumpItems.Remove(item);
                jumpList.JumpItems.Insert(0, item ?? CreateJumpTaskForPath(path));

                var menu = recentFileListMenus.FirstOrDefault(it => string.Compare(it.CommandParameter as string ?? string.Empty, path, StringComparison.OrdinalIgnoreCase) == 0);
                if (menu == null)
                    recentFileListMenus.Insert(0, CreateMenuItemForPath(path));
                else if (recentFileListMenus.IndexOf(menu) != 0)
                    recentFileListMenus.Move(recentFileListMenus.IndexOf(menu), 0);

            }
            else
            {
                jumpList.JumpItems.Insert(0, CreateJumpTaskForPath(path));
                recentFileListMenus.Insert(0, CreateMenuItemForPath(path));
            }

            // The menu and the jump list show no more paths than the list keeps.
            while (recentFileListMenus.Count > maxRecentFiles)
                recentFileListMenus.RemoveAt(recentFileListMenus.Count - 1);
            while (jumpList.JumpItems.Count > maxRecentFiles)
                jumpList.JumpItems.RemoveAt(jumpList.JumpItems.Count - 1);

            jumpList.Apply();

        }

        /// <summary>
        /// The header shows only the file name; the full path in CommandParameter is what the
        /// command passes on and what RecentFileOpened matches.
        /// </summary>
        private MenuItem CreateMenuItemForPath(string path)
        {
            var fileName = Path.GetFileName(path);
            var item = new MenuItem { Header = fileName, Command = recentFileListCommand, CommandParameter = path };

            return item;
        }

        /// <summary>
        /// Quoting keeps a path with spaces as one argument, and it is the form RecentFileOpened
        /// searches for in Arguments. Tasks go into the custom "Recent" category because OnStartup
        /// turns the built-in recent and frequent categories off.
        /// </summary>
        private JumpTask CreateJumpTaskForPath(string path)
        {
            var fileName = Path.GetFileName(path);

            return new JumpTask
            {
                CustomCategory = "Recent",
                Title = fileName,
                Arguments = "\"" + path + "\"",
                ApplicationPath = applicationPath
            };
        }

        /// <summary>
        /// The first argument selects the pink or special mode. Otherwise every argument is scanned
        /// for -testmode:on and -testmode:off in any letter case, off wins when both appear, and
        /// the settings are saved. The recent-file state is then built in this order: command,
        /// queue, menus, jump list.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Any() && e.Args[0].Equals(Language.Strings.PinkEdition_Argument))
                CurrenStartupMode = StartupMode.Pink;
            else if (e.Args.Any() && e.Args[0] == "special")
                CurrenStartupMode = StartupMode.Special;

            else if (e.Args.Any())
            {
                var arg = e.Args.FirstOrDefault(x => x.ToLower() == "-testmode:on");
                if (arg != null)
                    Seldanor.View.GUI.Properties.Settings.Default.TestMode = true;
                
                arg = e.Args.FirstOrDefault(x => x.ToLower() == "-testmode:off");
                if (arg != null)
                    Seldanor.View.GUI.Properties.Settings.Default.TestMode = false;

                Seldanor.View.GUI.Properties.Settings.Default.Save();
            }

            recentFileListCommand = new RelayCommand(parameter => OnOpenRecentFileRequested(parameter as string));
            recentFilePaths = ReadSavedRecentFilePaths();
            RecentFilePaths = recentFilePaths;
            recentFileListMenus = CreateFileListMenus(recentFilePaths);
            RecentFileListMenus = new ReadOnlyObservableCollection<MenuItem>(recentFileListMenus);

            // The first argument that is neither a switch nor a mode word is kept under the key
            // ArbitraryArgName in the application-wide Properties dictionary.
            var arbitraryFileNameProperty = FindFileNameArg(e.Args);
            if (!string.IsNullOrEmpty(arbitraryFileNameProperty))
            {
                Properties["ArbitraryArgName"] = arbitraryFileNameProperty;
            }
            jumpList = new JumpList
            {
                ShowRecentCategory = false,
                ShowFrequentCategory = false
            };
            UpdateRecentFiles(jumpList, recentFilePaths);
            JumpList.SetJumpList(this, jumpList);
            jumpList.Apply();
        }

        /// <summary>
        /// Drops arguments that begin with '-', "special" and the pink edition argument, then
        /// returns the first one left, or null if none is left; for ["-testmode:on", "C:\x.rsv"] it
        /// returns "C:\x.rsv".
        /// </summary>
        private static string FindFileNameArg(IEnumerable<string> args)
        {
            var arguments = args.Where(x => !x.StartsWith("-") && x != "special" && x != Language.Strings.PinkEdition_Argument);

            var strings = arguments as string[] ?? arguments.ToArray();
            return !strings.Any() ? null : strings[0];
        }

        private ObservableCollection<MenuItem> CreateFileListMenus(IEnumerable<string> filePaths)
        {
            var menus = new ObservableCollection<MenuItem>();

            // The queue holds the newest path last; the menu shows it first.
            foreach (string path in filePaths.Reverse())
                menus.Add(CreateMenuItemForPath(path));

            return menus;
        }
        /// <summary>
        /// Returns an empty queue when the file is missing or any read fails. Invalid lines are
        /// skipped, but the count is not trimmed here; the next AddRecentPath call trims it to
        /// maxRecentFiles.
        /// </summary>
        private Queue<string> ReadSavedRecentFilePaths()
        {
            try
            {
                var deserializationFilepath = Path.Combine(userStoragePath, recentFileListFileName);
                if (!File.Exists(deserializationFilepath))
                    return new Queue<string>();

                var paths = new Queue<string>();
                foreach (var line in File.ReadAllLines(deserializationFilepath))
                {
                    if (IsValidRsViewFilePath(line))
                        paths.Enqueue(line);
                }
                return paths;
            }
            catch
            {
                return new Queue<string>();
            }
        }

        /// <summary>
        /// Reverses the oldest-first queue so that the newest path becomes the first jump task,
        /// matching the menu order.
        /// </summary>
        private void UpdateRecentFiles(JumpList jList, IEnumerable<string> paths)
        {
            foreach (string path in paths.Reverse())
                jList.JumpItems.Add(CreateJumpTaskForPath(path));
        }

        private void OnOpenRecentFileRequested(string parameter)
        {
            if (OpenRecentFileRequested != null && !string.IsNullOrEmpty(parameter))
                OpenRecentFileRequested(this, new FilePathEventArgs(parameter));
        }
        /// <summary>
        /// Writes the queue oldest first, the order ReadSavedRecentFilePaths restores; a failed
        /// write is logged, and the list in memory stays as it is.
        /// </summary>
        private void SaveRecentFilePaths(Queue<string> paths)
        {
            try
            {
                var serializationFilePath = Path.Combine(userStoragePath, recentFileListFileName);

                File.WriteAllLines(serializationFilePath, paths);
            }
            catch (Exception ex)
            {
                RsVLogger.Log(string.Format("Could not save recent files to {0} in SaveRecentFilePaths method of App.xaml.cs", Environment.SpecialFolder.ApplicationData), ex);
            }
        }
    }
}
