/*
 * Writes timestamped entries to one log file in the user storage folder and can show that file in
 * a read-only window. Each Log call hands its text to a new background thread, which takes a
 * shared lock, makes sure the file exists and is within its size limit, and then appends the
 * entry. A header with hardware and software details gathered over WMI is written whenever the
 * file is new or has just been truncated. Those details are collected once and cached for the rest
 * of the process.
 */
namespace Seldanor.View.Domain.Utilities
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Management;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    public static class RsVLogger
    {
        public static readonly string RsVewvrLog = "rsvewvr.log";
        /// <summary>
        /// Resolved once when the class is first used, and every read and write in this class goes
        /// to this path.
        /// </summary>
        private static readonly string logFilename = Path.Combine(FileIO.FileIO.GetUserStoragePath(), RsVLogger.RsVewvrLog);
        /// <summary>
        /// Size limit in bytes that TrunkateIfNeeded checks before each entry is written.
        /// </summary>
        private const long maxLogFileSize = 2000000;
        /// <summary>
        /// Serializes the background writers so that two entries never interleave in the file.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// Filled on the first header write and reused afterwards, so the WMI queries run once per
        /// process whether they succeed or fail.
        /// </summary>
        private static SystemInfo systemInfo = null;
        /// <summary>
        /// The open log window, or null, so that OpenLogFile can reuse one window instead of
        /// opening another.
        /// </summary>
        private static Form errorLog = null;

        public static bool LogfileExists
        {
            get
            {
                return File.Exists(logFilename);
            }
        }

        public static void Log(string message)
        {
            Log(message, null);
        }

        /// <summary>
        /// Returns before anything is written, because the entry is built and appended on a
        /// separate thread.
        /// </summary>
        public static void Log(string message, Exception ex)
        {
            // A background thread does not keep the process alive, so an entry still waiting for
            // the lock when the process ends may not reach the file.
            var writer = new Thread(() =>
            {
                // The lock keeps each entry whole. The order in which waiting threads get the lock
                // is not fixed, so entries logged in quick succession may appear out of call
                // order.
                lock (lockObject)
                {
                    // Runs before every entry, so a deleted or oversized file gets a fresh header
                    // ahead of this entry.
                    InitializeLogFile();
                    var stringBuilder = GetLogTextStringBuilder();
                    stringBuilder.AppendLine(message + Environment.NewLine);
                    if (ex != null)
                    {
                        stringBuilder.AppendLine(ex + Environment.NewLine);
                    }
                    stringBuilder.AppendLine(Environment.NewLine + Environment.NewLine);
                    File.AppendAllText(logFilename, stringBuilder.ToString());
                }
            })
            {IsBackground = true};
            
            writer.Start();
        }

        public static void OpenLogFile()
        {
            // Creates an empty file first so the window has something to show even before anything
            // was logged.
            if (!File.Exists(logFilename))
            {
                File.Create(logFilename).Close();
            }

            if (errorLog != null)
            {
                // A window that is already open is brought to the front, and its text is not
                // reloaded.
                errorLog.Activate();
                return;
            }

            errorLog = new Form
            {
                Width = 600,
                Height = 400,
                MinimumSize = new Size(600, 400),
                ShowIcon = false,
                Text = string.Format("{0}", "SelvoDor View log file"),
                Name = "Error Log"
            };
            // Clearing the field on close makes the next call build a new window with the current
            // file content.
            errorLog.Closing += (sender, args) => errorLog = null;

            var textBox = new RichTextBox() { Dock = DockStyle.Fill, ReadOnly = true };
            errorLog.Controls.Add(textBox);

            // The text is a snapshot taken now, so entries written while the window stays open do
            // not appear in it.
            textBox.Text = File.ReadAllText(logFilename);
            errorLog.Show();
        }
        
        public static void InitializeLogFile()
        {
            // The header is written only when the file is missing or TrunkateIfNeeded has just
            // rewritten it; an existing file within the limit is left alone.
            if (File.Exists(logFilename) && !TrunkateIfNeeded())
            {
                return;
            }

            var stringBuilder =
                new StringBuilder("SelvoDor SelvoDor View Error Log | Initialized: " +
                                  DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            stringBuilder.AppendLine(Environment.NewLine);
            stringBuilder.AppendLine("=============================================================================================");
            stringBuilder.AppendLine("=============================================================================================");
            stringBuilder.AppendLine(Environment.NewLine);

            AddSystemInfo(stringBuilder);

            stringBuilder.AppendLine(Environment.NewLine);
            stringBuilder.AppendLine("=============================================================================================");
            stringBuilder.AppendLine("=============================================================================================");
            stringBuilder.AppendLine(Environment.NewLine + Environment.NewLine);

            // Appending creates the file when it is missing. After a truncation, it places the
            // header below the truncation marker line.
            File.AppendAllText(logFilename, stringBuilder.ToString());
        }

        /// <summary>
        /// Returns true only when the file was over the limit and has been rewritten. Returns false
        /// when the file is within the limit or when any step throws.
        /// </summary>
        private static bool TrunkateIfNeeded()
        {
            try
            {
                var fileInfo = new FileInfo(logFilename);
                if (fileInfo.Length <= maxLogFileSize)
                {
                    return false;
                }

                var fullLogFileContent = File.ReadAllText(logFilename);
                // The search start skips the excess plus 500000 more characters, then the next
                // newline is found so the kept text begins on a whole line. Example: a
                // 2,600,000-character file gives a start of 500000 + 600000 = 1,100,000, which
                // keeps about 1,500,000 characters. If no newline follows, index is -1 and the
                // whole text is kept.
                int index = fullLogFileContent.IndexOf('\n', 500000 + (int)(fullLogFileContent.Length - maxLogFileSize));

                // CreateText overwrites the file, so the marker line becomes the first line and
                // the text before index is dropped.
                var file = File.CreateText(logFilename);
                file.Write("==== Lines above truncated at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " =====" + Environment.NewLine);
                file.Write(fullLogFileContent.Substring(index + 1));
                file.Close();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private static void AddSystemInfo(StringBuilder stringBuilder)
        {
            // Once set, systemInfo is never replaced, so every later header repeats the details
            // gathered the first time.
            if (systemInfo == null)
            {
                try
                {
                    // An exception from a WMI query that GetSystemIdentifier does not catch, such
                    // as one from GetInstances, lands in the fallback below.
                    systemInfo = new SystemInfo(GetHardwareString(), GetSoftwareString());
                }
                catch (Exception ex)
                {
                    // Without WMI (e.g. under Mono) the header says so and the log is still written.
                    systemInfo = new SystemInfo("WMI not available: " + ex.Message, "OS Version: " + Environment.OSVersion);
                }
            }
            stringBuilder.AppendLine("Hardware " + Environment.NewLine + systemInfo.HardwareString + Environment.NewLine);
            stringBuilder.AppendLine("Software " + Environment.NewLine + systemInfo.SoftwareString + Environment.NewLine);
        }

        private static StringBuilder GetLogTextStringBuilder()
        {
            // Every entry starts with the current time and the running product version, followed
            // by a separator line.
            return new StringBuilder(
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                                            " (SelvoDor View Version: " + GetRsViewVersion() + ")" +
                                            Environment.NewLine + "=============================================================================================" +
                                            Environment.NewLine);
        }

        private static string GetHardwareString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("CPU: " + GetCPUInfo());
            stringBuilder.AppendLine("BIOS: " + GetBiosInfo());
            stringBuilder.AppendLine("DISK: " + GetDiskInfo());
            stringBuilder.AppendLine("Graphics: " + GetGraphicsInfo());
            stringBuilder.AppendLine("Network: " + GetNetworkInfo());

            return stringBuilder.ToString();
        }

        private static string GetSoftwareString()
        {
            var osInfo = Environment.OSVersion;
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("OS Name: " + GetSystemIdentifier("Win32_OperatingSystem", "Caption"));
            // When Version is null, only the label is written.
            stringBuilder.AppendLine("OS Version: " + (osInfo.Version != null ? osInfo.Version.ToString() : null));
            stringBuilder.AppendLine("OS SP: " + osInfo.ServicePack);

            return stringBuilder.ToString();
        }

        private static string GetCPUInfo()
        {
            return GetSystemIdentifier("Win32_Processor", "Name") + " (Processor ID: " +
                   GetSystemIdentifier("Win32_Processor", "ProcessorId") + ")";
        }

        private static string GetBiosInfo()
        {
            return GetSystemIdentifier("Win32_BIOS", "Manufacturer") + " " +
                   GetSystemIdentifier("Win32_BIOS", "SMBIOSBIOSVersion") + " " +
                   GetSystemIdentifier("Win32_BIOS", "IdentificationCode") + " " +
                   GetSystemIdentifier("Win32_BIOS", "SerialNumber") + " " +
                   GetSystemIdentifier("Win32_BIOS", "ReleaseDate") + " " +
                   GetSystemIdentifier("Win32_BIOS", "Version");
        }

        private static string GetDiskInfo()
        {
            return GetSystemIdentifier("Win32_DiskDrive", "Model") + " " +
                   GetSystemIdentifier("Win32_DiskDrive", "Manufacturer") + " " +
                   GetSystemIdentifier("Win32_DiskDrive", "Signature") + " " +
                   GetSystemIdentifier("Win32_DiskDrive", "TotalHeads");
        }

        private static string GetGraphicsInfo()
        {
            return GetSystemIdentifier("Win32_VideoController", "Name") + " " +
                   GetSystemIdentifier("Win32_VideoController", "DriverVersion");
        }

        private static string GetNetworkInfo()
        {
            // The MAC address comes from the first adapter configuration whose IPEnabled is true,
            // which need not be the adapter whose name is shown.
            return GetSystemIdentifier("Win32_NetworkAdapter", "Name") + " - (MAC: " +
                   GetSystemIdentifier("Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled") + ")";
        }

        /// <summary>
        /// Returns the property of the first WMI instance that can be read. Returns an empty string
        /// when there are no instances or when that value is null.
        /// </summary>
        private static string GetSystemIdentifier(string wmiClass, string wmiProperty)
        {
            string systemData = string.Empty;

            var mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                if (systemData == string.Empty)
                {
                    // If reading the property throws, the exception is ignored and the next
                    // instance is tried.
                    try
                    {
                        if (mo[wmiProperty] != null)
                        {
                            systemData = mo[wmiProperty].ToString();
                        }
                        // A null value also ends the loop, so later instances are not consulted.
                        break;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return systemData;
        }

        /// <summary>
        /// Works like the two-argument overload, but considers only instances whose wmiMustBeTrue
        /// property renders as the string "True".
        /// </summary>
        private static string GetSystemIdentifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
        {
            string systemData = string.Empty;
            
            var mc = new ManagementClass(wmiClass);
            ManagementObjectCollection moc = mc.GetInstances();
            
            foreach (ManagementObject mo in moc)
            {
                if (mo[wmiMustBeTrue].ToString() != "True")
                {
                    continue;
                }

                if (systemData == string.Empty)
                {
                    try
                    {
                        if (mo[wmiProperty] != null)
                        {
                            systemData = mo[wmiProperty].ToString();
                        }
                        break;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return systemData;
        }

        /// <summary>
        /// Reads the product version of the entry executable. Any failure gives an empty string, so
        /// the entry header is still written.
        /// </summary>
        private static string GetRsViewVersion()
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Immutable pair holding the hardware text and software text placed in every header.
        /// </summary>
        private sealed class SystemInfo
        {
            internal string HardwareString { get; private set; }

            internal string SoftwareString { get; private set; }

            internal SystemInfo(string hw, string sw)
            {
                HardwareString = hw;
                SoftwareString = sw;
            }
        }
    }
}
