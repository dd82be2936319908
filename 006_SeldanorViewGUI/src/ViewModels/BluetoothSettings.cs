/*
 * Stores one Bluetooth base unit's address and name in application settings and validates
 * candidates. Save writes only a valid pair that differs from the stored one; Forget empties both,
 * which IsBlank then reports as blank.
 */
using System.Text.RegularExpressions;
using Seldanor.View.GUI.Properties;

namespace Seldanor.View.GUI.ViewModels {
    internal static class BluetoothSettings {
        private const string baseunitPrefix = "X2 Base Unit – ";
        private const string settingsAddr = "BluetoothBaseUnitAddr";
        private const string settingsName = "BluetoothBaseUnitName";

        public static string Addr => (string)Settings.Default[settingsAddr];
        public static string Name => (string)Settings.Default[settingsName];

        public static void Save(string addr, string name) {
            // An invalid pair is dropped silently.
            if (!IsValid(addr, name)) return;
            if (IsSaved(addr, name)) return;

            Settings.Default[settingsAddr] = addr;
            Settings.Default[settingsName] = name;
            Settings.Default.Save();
        }
        public static void Forget() {
            Settings.Default[settingsAddr] = string.Empty;
            Settings.Default[settingsName] = string.Empty;
            Settings.Default.Save();
        }

        private static bool IsValid(string addr, string name)
            => IsValidAddr(addr) && IsValidName(name);

        public static bool IsValidAddr(string addr)
            => !string.IsNullOrEmpty(addr) && IsAddr(addr);
        public static bool IsValidName(string name)
            => !string.IsNullOrEmpty(name) && IsName(name);

        public static bool IsAddr(string input) {
            // Accepts six hex pairs joined by colons or hyphens, which may be mixed, such as
            // "00:1A:2B:3C:4D:5E", or twelve bare hex digits.
            var pattern = new Regex("^([0-9A-Fa-f]{2}[:-]){5}([0-9A-Fa-f]{2})$|^[0-9A-Fa-f]{12}$");
            return pattern.IsMatch(input);
        }
        public static bool IsName(string deviceName)
            => !string.IsNullOrEmpty(deviceName) && deviceName.StartsWith(baseunitPrefix);
        public static bool IsBlank()
            => !IsValid(Addr, Name);
        public static bool IsSaved(string addr, string name)
            => IsValid(addr, name) && addr.Equals(Addr) && name.Equals(Name);
    }
}
