using System;
using System.Diagnostics.CodeAnalysis;

namespace X2Sdk.Models
{
    /// <summary>
    /// Represents a range setting.
    /// </summary>
    public class RangeSetting : SettingBase<double>
    {
        /// <summary>
        /// The minimum value.
        /// </summary>
        public double Min { get; private set; }

        /// <summary>
        /// The stepping resolution.
        /// </summary>
        public double Step { get; private set; }

        /// <summary>
        /// The maximum value.
        /// </summary>
        public double Max { get; private set; }

        /// <summary>
        /// The unit belonging to the value.
        /// </summary>
        public string Unit { get; private set; }

        /// <summary>
        /// Gets or sets the setting value. Cannot be <see langword="null"/>.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">parameter <paramref name="value"/> is null</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">parameter <paramref name="value"/> is out of range</exception>
        public override double Value
        {
            get { return base.Value; }
            set
            {
                // The value is snapped to the step before the bounds check. For example, with a
                // step of 0.5, an input of 10.26 becomes 10.5 and is compared with Min and Max as
                // 10.5.
                var rounded = RoundToResolution(value, Step);
                if (rounded < Min || rounded > Max) throw new ArgumentOutOfRangeException("value");

                base.Value = RoundToResolution(value, Step);
            }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="step">The stepping resolution.</param>
        /// <param name="max">The maximum value.</param>
        /// <param name="unit">The unit for the setting.</param>
        /// <exception cref="System.ArgumentNullException">parameter <paramref name="key"/> is null or parameter <paramref name="name"/> is null or parameter <paramref name="unit"/> is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">parameter <paramref name="value"/> is out of range</exception>
        internal RangeSetting(string key, string name, double value, double min, double step, double max, string unit)
            : base(key, name)
        {
            if (unit == null) throw new ArgumentNullException("unit");
            // This check runs on the raw bounds, before rounding. After rounding, Min and Max
            // still differ from the arguments whenever they do not fall on the step.
            if (min > max) throw new ArgumentOutOfRangeException("min and max");

            // Step must be assigned before Value below, because the setter rounds by Step. Min and
            // Max are rounded to the step as well. For example, min 0.3 with step 0.5 becomes 0.5.
            Min = RoundToResolution(min, step);
            Step = step;
            Max = RoundToResolution(max, step);
            Unit = unit;
            // The initial value goes through the overridden setter, so an out-of-range value
            // throws ArgumentOutOfRangeException from this constructor.
            Value = value;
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
            RangeSetting other = obj as RangeSetting;
            if (other == null) return false;

            var a = Key.Equals(other.Key);
            // All numeric members are compared with an absolute tolerance of 0.000001, which
            // absorbs rounding error from snapping values to the step.
            var b = Math.Abs(Value - other.Value) < 0.000001;
            var c = Math.Abs(Min - other.Min) < 0.000001;
            var d = Math.Abs(Step - other.Step) < 0.000001;
            var e = Math.Abs(Max - other.Max) < 0.000001;
            var f = Unit.Equals(other.Unit);

            return a && b && c && d && e && f;
        }

        /// <summary>
        /// Computes the hash code for the current instance.
        /// </summary>
        /// <returns>
        /// An integer that is a hash code for the current instance of this object.
        /// </returns>
        public override int GetHashCode()
        {
            // The cast truncates the value toward zero, so 2.9 and 2.1 both contribute 2. Two
            // values within tolerance on either side of a whole number, such as 2.9999999 and 3.0,
            // can still hash differently.
            return Key.GetHashCode() ^ (int)Value;
        }

        /// <summary>
        /// Rounds the specified value to resolution.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="resolution">The resolution.</param>
        /// <returns>A double that is rounded to the specified resolution.</returns>
        private static double RoundToResolution(double value, double resolution)
        {
            // The quotient is rounded to the nearest even integer on ties, then multiplied back by
            // the resolution. For example, a value of 7.3 with resolution 2 gives 3.65, which
            // rounds to 4 and returns 8. The int cast overflows for quotients beyond the int
            // range, and a resolution of 0 yields an undefined quotient.
            return (int)Math.Round(value / resolution) * resolution;
        }
    }
}
