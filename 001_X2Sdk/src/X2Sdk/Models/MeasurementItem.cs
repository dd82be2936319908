using System;

namespace X2Sdk.Models
{
    /// <summary>
    /// Contains a measurement result value.
    /// </summary>
    /// <remarks>
    /// <para>
    /// All units, i.e. A, °C, s, etc. are international and metric units.
    /// </para>
    /// ScaledValue is used by X2Live and Diagnostics, though UnscaledValue contains the raw device value.
    /// </remarks>
    public class MeasurementItem
    {
        /// <summary>
        /// Gets the key.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the scaled value.
        /// </summary>
        public MeasuredValue ScaledValue { get; private set; }

        /// <summary>
        /// Gets the unscaled value.
        /// </summary>
        public MeasuredValue UnscaledValue { get; private set; }

        /// <summary>
        /// Gets Metadata.
        /// </summary>
        public Metadata Metadata { get; private set; }

        /// <summary>
        /// Gets the waveform. Might be <see langword="null"/>.
        /// </summary>
        public Waveform Waveform { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has a waveform.
        /// </summary>
        public bool HasWaveform { get { return Waveform != null; } }

        /// <summary>
        /// Gets last error that occured during this measurment item. Might be null.
        /// </summary>
        public NamedString Error { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has an error.
        /// </summary>
        public bool HasError { get { return Error != null; } }

        /// <summary>
        /// Initializes a new instance. The new instance contains a result values of a measurement.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <param name="scaledValue">The scaled value.</param>
        /// <param name="unscaledValue">The unscaled value.</param>
        /// <param name="metadata">Metadata.</param>
        /// <param name="waveform">The waveform. Might be <see langword="null"/>.</param>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="key"/> is null or parameter <paramref name="name"/> is null or parameter <paramref name="scaledValue" /> is null or parameter <paramref name="unscaledValue" /> is null or parameter <paramref name="metadata"/> is null.</exception>
        internal MeasurementItem(
            string key, 
            string name, 
            MeasuredValue scaledValue,
            MeasuredValue unscaledValue,
            Metadata metadata,
            Waveform waveform = null,
            NamedString error = null)
        {
            // Waveform and Error are optional. Every other argument is required, because Equals
            // dereferences ScaledValue, UnscaledValue and Metadata on both sides.
            if (key == null) throw new ArgumentNullException("key");
            if (name == null) throw new ArgumentNullException("name");
            if (scaledValue == null) throw new ArgumentNullException("scaledValue");
            if (unscaledValue == null) throw new ArgumentNullException("unscaledValue");
            if (metadata == null) throw new ArgumentNullException("metadata");

            Key = key;
            Name = name;
            ScaledValue = scaledValue;
            UnscaledValue = unscaledValue;
            Metadata = metadata;
            Waveform = waveform;
            Error = error;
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
            MeasurementItem other = obj as MeasurementItem;
            if (other == null) return false;

            // Equality compares every member, including the nested values, the metadata tree and
            // the optional waveform and error.
            var a = other.Key == Key;
            var b = other.Name == Name;
            var c = other.ScaledValue.Equals(ScaledValue);
            var d = other.UnscaledValue.Equals(UnscaledValue);
            var e = other.Metadata.Equals(Metadata);
            // If only one side has a waveform, the items are unequal. If neither side has one, the
            // items are equal.
            var g = other.Waveform == null ? Waveform == null : other.Waveform.Equals(Waveform);
            var h = other.Error == null ? Error == null : other.Error.Equals(Error);

            return a && b && c && d && e && g && h;
        }

        /// <summary>
        /// Computes the hash code for the current instance.
        /// </summary>
        /// <returns>
        /// An integer that is a hash code for the current instance of this object.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash combines the key with ScaledValue's hash, which comes only from its numeric
            // value. Equal items share both, so the hash stays consistent with Equals.
            return Key.GetHashCode() ^ ScaledValue.GetHashCode();
        }
    }
}
