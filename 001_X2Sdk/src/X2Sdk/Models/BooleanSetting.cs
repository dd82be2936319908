using System;

namespace X2Sdk.Models
{
    /// <summary>
    /// Represents a boolean setting.
    /// </summary>
    public class BooleanSetting : SettingBase<bool>
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException">parameter <paramref name="key"/> is null or parameter <paramref name="name"/> is null.</exception>
        internal BooleanSetting(string key, string name, bool value) : base(key, name)
        {
            // Assigning through the property raises PropertyChanged, but nobody can be subscribed
            // yet during construction.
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
            BooleanSetting other = obj as BooleanSetting;
            // Name is not part of equality, only the key and the value.
            return other != null && Key.Equals(other.Key) && Value == other.Value;
        }

        /// <summary>
        /// Computes the hash code for the current instance.
        /// </summary>
        /// <returns>
        /// An integer that is a hash code for the current instance of this object.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash uses the key only, which stays consistent with Equals.
            return Key.GetHashCode();
        }
    }
}
