// Stand-in for the 32feet.NET Bluetooth library (InTheHand.Net.Personal): only the members
// HidLib.Bth calls, written for a machine with no Bluetooth radio.
using System;
using System.Globalization;

namespace InTheHand.Net
{
    /// <summary>
    /// A 48-bit Bluetooth device address; text form is 12 hex digits.
    /// </summary>
    public sealed class BluetoothAddress
    {
        private readonly long value;

        private BluetoothAddress(long value)
        {
            this.value = value & 0xFFFFFFFFFFFFL;
        }

        /// <summary>
        /// Accepts 12 hex digits, optionally separated by ':' or '-'.
        /// </summary>
        public static BluetoothAddress Parse(string text)
        {
            var digits = text.Replace(":", string.Empty).Replace("-", string.Empty);
            if (digits.Length != 12 || !long.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                throw new FormatException("Not a Bluetooth address: " + text);
            }
            return new BluetoothAddress(value);
        }

        public override string ToString()
        {
            return value.ToString("X12", CultureInfo.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            return obj is BluetoothAddress other && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public static bool operator ==(BluetoothAddress a, BluetoothAddress b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(BluetoothAddress a, BluetoothAddress b)
        {
            return !(a == b);
        }
    }
}
