/*
 * Prepares process-wide settings and then runs the application. Main sets a path-handling switch,
 * removes a corrupted user config, upgrades the settings once, picks the UI language and starts
 * the single-instance manager. Before the settings upgrade, the newest user.config of an earlier
 * build is copied from a sibling settings folder into the current one. All of this runs on the STA
 * thread that later runs the WPF app, so the UI culture set here applies to it.
 */
using Seldanor.View.Domain.Utilities;
using Seldanor.View.GUI.Properties;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.GUI.ViewModels;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Seldanor.View.GUI.Dialogs;
using Seldanor.View.Language;

namespace Seldanor.View.GUI
{
    public static class Startup
    {
        #region Methods

        /// <summary>
        ///     Application Entry Point.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // Set before any other work, so that every later path operation sees it.
            AppContext.SetSwitch("Switch.System.IO.UseLegacyPathHandling", true);
            // Runs before UpgradeConfig first reads Settings.Default.
            SettingsViewModel.DeleteCorruptedUserConfigFile();
            UpgradeConfig();
            SetLanguage();

            // Create InstanceManager with single instance mode active
            var manager = new InstanceManager(false);
            manager.Run(args);
        }

        /// <summary>
        /// HasUpgradedSettings limits this to one run per settings file. The old config is copied
        /// in before Upgrade runs, and Save then stores both the imported values and the flag.
        /// </summary>
        private static void UpgradeConfig()
        {
            if (Settings.Default.HasUpgradedSettings) return;

            CopyOldConfigFoldersToSettings();

            Settings.Default.Upgrade();
            Settings.Default.HasUpgradedSettings = true;
            Settings.Default.Save();
        }


        private static void CopyOldConfigFoldersToSettings()
        {
            try
            {
                var configFullPath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;

                var userCurrentFolder = string.Empty;
                var userParentFolder = string.Empty;

                for (int i = 0, j = configFullPath.Length - 1; j > 0; j--)
                {
                    if(configFullPath[j] != Path.DirectorySeparatorChar) continue;

                    i++;

                    if (i == 2)
                    {
                        userCurrentFolder = configFullPath.Substring(0, j);
                    }
                    else if (i == 3)
                    {
                        userParentFolder = configFullPath.Substring(0, j);
                        break;
                    }
                }

                // Collects every folder two levels below the parent, that is, the subfolders of
                // each sibling settings folder.
                var allCulturePaths = new List<string>();
                foreach (var path in Directory.EnumerateDirectories(userParentFolder))
                {
                    allCulturePaths.AddRange(Directory.GetDirectories(path));
                }

                // The last path segment must parse as a Version; if it does not, the constructor
                // throws and the catch abandons the whole copy. Ordering by Version puts 1.10
                // after 1.9, and LastOrDefault picks the highest.
                var prevXViewPath = allCulturePaths
                    .Where(x => x.Contains("X2View.exe"))
                    .OrderBy(x => new Version(x.Split(Path.DirectorySeparatorChar).Last()))
                    .LastOrDefault();

                var prevRsViewPath = allCulturePaths
                    .Where(x => x.Contains("Seldanor.View.GUI.exe"))
                    .OrderBy(x => new Version(x.Split(Path.DirectorySeparatorChar).Last()))
                    .LastOrDefault();

                // A Seldanor.View.GUI.exe folder is preferred over an X2View.exe one.
                var userPreviousPath = prevRsViewPath ?? prevXViewPath;

                if (userPreviousPath == null) return;

                // A previous folder that already lies under the current folder is not copied.
                if (userPreviousPath.Contains(userCurrentFolder))
                    return;
                
                var newPath = Path.Combine(userCurrentFolder, userPreviousPath.Split(Path.DirectorySeparatorChar).Last());
                Directory.CreateDirectory(newPath);
                // File.Copy does not overwrite, so an existing user.config makes it throw, and the
                // catch leaves that file in place.
                File.Copy(Path.Combine(userPreviousPath, "user.config"), Path.Combine(newPath, "user.config"));
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// An unknown saved language key is replaced by the first entry whose culture name equals
        /// the current UI culture, or else by the first entry, and this choice is not saved here. A
        /// culture name that CultureInfo rejects is ignored, which leaves the system UI culture in
        /// place.
        /// </summary>
        private static void SetLanguage()
        {
            if (!SettingsViewModel.Languages.TryGetValue(Settings.Default.Language, out var language))
            {
                IEnumerable<KeyValuePair<string, string>> matchedLanguage = SettingsViewModel.Languages.Where(x => x.Value == Thread.CurrentThread.CurrentUICulture.Name);
                IList<KeyValuePair<string, string>> matchedLanguageList = matchedLanguage as IList<KeyValuePair<string, string>> ?? matchedLanguage.ToList();
                if (matchedLanguageList.Any())
                {
                    Settings.Default.Language = matchedLanguageList[0].Key;
                }
                else
                {
                    Settings.Default.Language = SettingsViewModel.Languages.First().Key;
                }
            }

            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(SettingsViewModel.Languages[Settings.Default.Language]);
            }
            catch (Exception)
            {
                // ignored
            }
        }
        #endregion
    }
}
