using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace X2Sdk.Models
{
    /// <summary>
    /// Contains the information about all sensor settings.
    /// </summary>
    /// <remarks>
    /// A sensor returns sensor settings.
    /// All units, i.e. A, °C, s, etc. are international and metric units.
    /// </remarks>
    public class SensorSettings
    {
        /// <summary>
        /// Gets the sensor key.
        /// </summary>
        public string SensorKey { get; private set; }

        /// <summary>
        /// Gets the available sensor setting keys.
        /// </summary>
        public ReadOnlyCollection<string> Keys { get; private set; }

        /// <summary>
        /// Gets the <see cref="BooleanSetting"/> instances.
        /// </summary>
        public ReadOnlyCollection<BooleanSetting> BooleanSettings { get; private set; }

        /// <summary>
        /// Gets the <see cref="EnumSetting"/> instances.
        /// </summary>
        public ReadOnlyCollection<EnumSetting> EnumSettings { get; private set; }

        /// <summary>
        /// Gets the <see cref="RangeSetting"/> instances.
        /// </summary>
        public ReadOnlyCollection<RangeSetting> RangeSettings { get; private set; }

        /// <summary>
        /// Initializes a new instance. The new instance contains data about all <see cref="SensorSettings"/> for a sensor.
        /// </summary>
        /// <remarks>
        /// To set the value for a single sensor setting, use <see cref="X2Mobile.SetSetting(string, string, object)" />.
        /// </remarks>
        /// <param name="sensorKey">The sensor key.</param>
        /// <param name="keys">The sensor setting keys.</param>
        /// <param name="booleanSettings">The boolean setting instances.</param>
        /// <param name="enumSettings">The enum setting instances.</param>
        /// <param name="rangeSettings">the range setting instances.</param>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="sensorKey"/> is null or parameter <paramref name="keys"/> is null or parameter <paramref name="keys"/> contains null or parameter <paramref name="booleanSettings"/> is null or parameter <paramref name="enumSettings"/> is null or parameter <paramref name="rangeSettings"/> is null.</exception>
        internal SensorSettings(string sensorKey, Collection<string> keys, Collection<BooleanSetting> booleanSettings, Collection<EnumSetting> enumSettings, Collection<RangeSetting> rangeSettings)
        {
            if (sensorKey == null) throw new ArgumentNullException("sensorKey");
            // Only keys is checked for null elements. The three setting lists may contain nulls,
            // which would then fail inside the key lookups below.
            if (keys == null || keys.Contains(null)) throw new ArgumentNullException("keys");
            if (booleanSettings == null) throw new ArgumentNullException("booleanSettings");
            if (enumSettings == null) throw new ArgumentNullException("enumSettings");
            if (rangeSettings == null) throw new ArgumentNullException("rangeSettings");

            SensorKey = sensorKey;
            Keys = new ReadOnlyCollection<string>(keys);
            BooleanSettings = new ReadOnlyCollection<BooleanSetting>(booleanSettings);
            EnumSettings = new ReadOnlyCollection<EnumSetting>(enumSettings);
            RangeSettings = new ReadOnlyCollection<RangeSetting>(rangeSettings);
        }

        /// <summary>
        /// Returns true if a boolean setting with the specified key exists.
        /// </summary>
        /// <param name="key">The key to look for.</param>
        /// <returns>True if a setting was found, otherwise false.</returns>
        public bool HasBooleanSetting(string key)
        {
            return BooleanSetting(key) != null;
        }

        /// <summary>
        /// Returns a boolean setting with the specified key.
        /// </summary>
        /// <param name="key">The key to look for.</param>
        /// <returns>The found setting instance or <see langword="null"/>.</returns>
        public BooleanSetting BooleanSetting(string key)
        {
            // SingleOrDefault throws InvalidOperationException if two boolean settings share the
            // key. A missing key returns null.
            return BooleanSettings.SingleOrDefault(t => t.Key == key);
        }

        /// <summary>
        /// Returns true if an enum setting with the specified key exists.
        /// </summary>
        /// <param name="key">The key to look for.</param>
        /// <returns>True if a setting was found, otherwise false.</returns>
        public bool HasEnumSetting(string key)
        {
            // This inherits the lookup's rule, so it throws rather than returning true when the
            // key is duplicated.
            return EnumSetting(key) != null;
        }

        /// <summary>
        /// Returns an enum setting with the specified key.
        /// </summary>
        /// <param name="key">The key to look for.</param>
        /// <returns>The found setting instance or <see langword="null"/>.</returns>
        public EnumSetting EnumSetting(string key)
        {
            // A duplicate key among enum settings throws here. A missing key returns null.
            return EnumSettings.SingleOrDefault(t => t.Key == key);
        }

        /// <summary>
        /// Returns true if a range setting with the specified key exists.
        /// </summary>
        /// <param name="key">The key to look for.</param>
        /// <returns>True if a setting was found, otherwise false.</returns>
        public bool HasRangeSetting(string key)
        {
            return RangeSetting(key) != null;
        }

        /// <summary>
        /// Returns a range setting with the specified key.
        /// </summary>
        /// <param name="key">The key to look for.</param>
        /// <returns>The found setting instance or <see langword="null"/>.</returns>
        public RangeSetting RangeSetting(string key)
        {
            // A duplicate key among range settings throws here. A missing key returns null.
            return RangeSettings.SingleOrDefault(t => t.Key == key);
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
            SensorSettings other = obj as SensorSettings;
            if (other == null) return false;

            // Every list must match in the same order, with each setting compared by its own
            // Equals.
            var a = SensorKey.Equals(other.SensorKey);
            var b = Keys.SequenceEqual(other.Keys);
            var c = BooleanSettings.SequenceEqual(other.BooleanSettings);
            var d = EnumSettings.SequenceEqual(other.EnumSettings);
            var e = RangeSettings.SequenceEqual(other.RangeSettings);

            return a && b && c && d && e;
        }

        /// <summary>
        /// Computes the hash code for the current instance.
        /// </summary>
        /// <returns>
        /// An integer that is a hash code for the current instance of this object.
        /// </returns>
        public override int GetHashCode()
        {
            var hash = SensorKey.GetHashCode();

            // Only the sensor key and the setting keys feed the hash, combined by XOR. Order does
            // not matter and a repeated key cancels itself.
            return Keys.Aggregate(hash, (current, key) => current ^ key.GetHashCode());
        }
    }
}
