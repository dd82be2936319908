using System;

namespace X2Sdk.Models
{
    /// <summary>
    /// Contains a measurement value with optional display digit information.
    /// </summary>
    /// <remarks>
    /// All units, i.e. A, °C, s, etc. are international and metric units.
    /// </remarks>
    public class MeasuredValue
    {
        /// <summary>
        /// Null if value is not available (when equal to "---").
        /// </summary>
        public decimal? Value { get; private set; }

        /// <summary>
        /// Number of digits to display.
        /// </summary>
        public uint? Digits { get; private set; }

        /// <summary>
        /// The unit belonging to the value.
        /// </summary>
        public string Unit { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the value contains a valid number.
        /// </summary>
        public bool HasValue { get { return Value.HasValue; } }

        /// <summary>
        /// Initializes a new instance with no-value.
        /// </summary>
        /// <param name="unit">The unit for the value.</param>
        /// <exception cref="System.ArgumentNullException">parameter <paramref name="unit"/> is null</exception>
        internal MeasuredValue(string unit)
        {
            // An instance built with this constructor alone has a null Value, so HasValue is false
            // and ToString prints "---" in place of the number.
            if (unit == null) throw new ArgumentNullException("unit");

            Unit = unit;
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="digits">Number of digits.</param>
        /// <param name="unit">The unit for the value.</param>
        /// <exception cref="System.ArgumentNullException">parameter <paramref name="unit"/> is null</exception>
        internal MeasuredValue(decimal value, uint? digits, string unit) : this(unit)
        {
            // The unit check runs first through the chained constructor. A null unit throws before
            // Value or Digits are assigned.
            Value = value;
            Digits = digits;
        }

        /// <summary>
        /// Compares the current instance with another object of the same type.
        /// </summary>
        /// <param name="obj">The object to compare against the current instance.</param>
        /// <returns>
        /// An integer <c>(</c> <c>true: != 0, false: = 0</c> <c>)</c> that indicates whether the current instance differs or is identical to <paramref name="obj"/>.
        /// </returns>
        public override bool Equals(object obj)
        {
            MeasuredValue other = obj as MeasuredValue;
            if (other == null) return false;

            // Comparing two decimal? values treats two missing values as equal. Decimal equality
            // ignores scale, so 1.0 and 1.00 compare equal, while Digits is compared separately.
            var a = other.Value == Value;
            var b = other.Digits == Digits;
            var c = other.Unit == Unit;

            return a && b && c;
        }

        /// <summary>
        /// Computes the hash code for the current instance.
        /// </summary>
        /// <returns>
        /// An integer that is a hash code for the current instance of this object.
        /// </returns>
        public override int GetHashCode()
        {
            // Every missing value hashes the same, since the hash of a null decimal? is 0. Unit
            // and Digits do not affect the hash.
            return Value.GetHashCode();
        }

        /// <summary>
        /// Returns a new string representing the specified integer with localized format information.
        /// </summary>
        /// <returns>
        /// A new string representing the specified integer.
        /// </returns>
        public override string ToString()
        {
            // A missing value prints as "---" followed by the unit. For example, a value of 36.5
            // with unit "°C" prints "36.5 °C", and no value prints "--- °C". The number's format
            // follows the current culture.
            return string.Format("{0} {1}", HasValue ? Value.ToString() : "---", Unit);
        }
    }
}
