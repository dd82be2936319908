namespace Seldanor.View.Domain.Utilities
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Runtime.InteropServices;

    using Microsoft.Win32;

    /// <summary>
    /// Reports the installed Excel version by reading the App Paths registry entry for excel.exe,
    /// with a COM start of Excel as the fallback for the main version number.
    /// </summary>
    public static class ExcelUtils
    {
        private const string excelTitlePrefix = "Microsoft Excel";
        private const string excelAppNotFound = "Not available";

        // The folloing Key is defined in the Windows registry, and its default value is the path of the Microsoft Excel application.
        private const string registeryAppPath = @"Software\Microsoft\Windows\CurrentVersion\App Paths\\";

        public static string GetFullVersionInfo()
        {
            string versionName = GetExcelMainVersionName(GetExcelMainVersionNo());
            string buildNumber = GetFullExcelBuildNumber();

            return string.Format("Using {0}, Build Number: {1}", versionName, buildNumber);
        }

        public static string GetFullExcelBuildNumber()
        {
            try
            {
                // The per-user registration is checked first, so it wins over the machine-wide one
                // when both exist.
                RegistryKey excelRegistryKey = ExcelRegKey(Registry.CurrentUser) ?? ExcelRegKey(Registry.LocalMachine);
                if (excelRegistryKey == null)
                {
                    return excelAppNotFound;
                }
                // The default value of the App Paths key holds the executable path, and the build
                // number is read from that file's version resource; any failure along the way
                // yields the "Not available" text.
                return FileVersionInfo.GetVersionInfo(excelRegistryKey.GetValue(string.Empty).ToString()).FileVersion;
            }
            catch
            {
                return excelAppNotFound;
            }
        }

        private static RegistryKey ExcelRegKey(RegistryKey rootKey)
        {
            return rootKey.OpenSubKey(registeryAppPath + "excel.exe");
        }

        /// <summary>
        /// Returns the major version, for example 15 for a file version of "15.0.4569.1506".
        /// </summary>
        public static int GetExcelMainVersionNo()
        {
            RegistryKey excelRegistryKey = ExcelRegKey(Registry.CurrentUser) ?? ExcelRegKey(Registry.LocalMachine);
            if (excelRegistryKey != null)
            {
                try
                {
                    // A missing file, a null default value or a non-numeric first segment all land
                    // in the catch and fall through to the COM approach.
                    return int.Parse(FileVersionInfo.GetVersionInfo(excelRegistryKey.GetValue(string.Empty).ToString()).FileVersion.Split('.')[0]);
                }
                catch
                {
                    // Not a crucial error, we just try another approach:
                }
            }

            // There may localized configurations where the path to the executable is not defined in the Windows registry,
            // or the old version number is defined. In that case we must execute this extra code.
            // WARNING: This section spawns as process of Excel which we need to kill.
            var excel = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(Marshal.GetTypeFromCLSID(
                new Guid("00024500-0000-0000-C000-000000000046")));

            // Excel reports its version as text such as "16.0", so it is parsed with the invariant
            // culture; under a culture that uses a comma as decimal separator "16.0" would
            // otherwise not parse as 16.
            try
            {
                return (int)Convert.ToDouble(excel.Version, CultureInfo.InvariantCulture.NumberFormat);
            }
            finally
            {
                // Quit and release run even when parsing throws, so a started Excel process is not
                // left running.
                try
                {
                    excel.Quit();
                    Marshal.ReleaseComObject(excel);
                }
                catch
                {
                    // The version is already known; failing to close Excel is not crucial.
                }
            }
        }

        /// <summary>
        /// Maps a major version number to a display name; numbers above 15 and below 9 are grouped,
        /// and 13 falls to "Unknown Excel Version".
        /// </summary>
        private static string GetExcelMainVersionName(int version)
        {
            if (version > 15)
            {
                return "Microsoft Excel 2013 or newer";
            }
            if (version < 9)
            {
                return "Microsoft Excel 2000 or older";
            }
            // The -1 case is never reached, because the "below 9" check above already returns for
            // it.
            switch (version)
            {
                case -1:
                    return excelAppNotFound;
                case 9:
                    return "Microsoft Excel 2000";
                case 10:
                    return "Microsoft Excel 2002";
                case 11:
                    return "Microsoft Excel 2003";
                case 12:
                    return "Microsoft Excel 2007";
                case 14:
                    return "Microsoft Excel 2010";
                case 15:
                    return "Microsoft Excel 2013";
                default:
                    return "Unknown Excel Version";
            }
        }
    }
}
