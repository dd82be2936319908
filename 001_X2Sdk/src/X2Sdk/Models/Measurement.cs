using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace X2Sdk.Models
{
    /// <summary>
    /// Contains data of a measurement.
    /// </summary>
    /// <remarks>
    /// A sensor returns sensor values, an external sensor (i.e. a sphygmomanometer) returns external sensor values.
    /// All units, i.e. A, °C, s, etc. are international and metric units.
    /// </remarks>
    public class Measurement : IEnumerable<MeasurementItem>
    {
        /// <summary>
        /// Gets the unique instance id.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the date time of this measurement in universal time.
        /// </summary>
        public DateTime DateTime { get; private set; }

        /// <summary>
        /// Gets the type of this measurement.
        /// </summary>
        public MeasurementType Type { get; private set; }

        /// <summary>
        /// Gets the sensor key.
        /// </summary>
        public string SensorKey { get; private set; }

        /// <summary>
        /// Gets the sensor name that performed this measurement.
        /// </summary>
        public string SensorName { get; private set; }

        /// <summary>
        /// Gets sensor/External sensor Metadata.
        /// </summary>
        /// <remarks>
        /// Available keys for <see cref="MeasurementType.Live"/>: ">State", ">Measurement", ">Range", ">...".<br/>
        /// Available keys for <see cref="MeasurementType.Full"/>: ">State", ">Measurement", ">Timing", ">...".<br/>
        /// Available keys for <see cref="MeasurementType.External"/>: ">State", ">Measurement", ">...".<br/>
        /// The ">..." is replaced with the class name of the sensor module.
        /// </remarks>
        public Metadata Metadata { get; private set; }

        /// <summary>
        /// Gets sensor debug Metadata. Debug data contains diagnostics and development information. Might be <see langword="null"/>.
        /// </summary>
        /// <remarks>
        /// Available keys for <see cref="MeasurementType.Live"/>: "Measurement", "...".<br/>
        /// Available keys for <see cref="MeasurementType.Full"/>: "Measurement", "...".<br/>
        /// Available keys for <see cref="MeasurementType.External"/>: "Measurement", "...".<br/>
        /// The "..." is replaced with the class name of the sensor module.
        /// </remarks>
        public Metadata DebugMetadata { get; private set; }

        /// <summary>
        /// Gets settings that were used during the measurement.
        /// </summary>
        /// <remarks>
        /// On all types of measurements, always the key "Measurement" is available. Other sensor settings with other keys are not available. Some obsolete labels are still available.
        /// </remarks>
        public ReadOnlyCollection<NamedString> Settings { get; private set; }

        /// <summary>
        /// Gets the actual measurement result values.
        /// </summary>
        public ReadOnlyCollection<MeasurementItem> Items { get; private set; }

        /// <summary>
        /// Gets base unit context. Might be <see langword="null"/>.
        /// </summary>
        public BaseUnitContext BaseUnitContext { get; private set; }

        /// <summary>
        /// Gets last error that occured during this measurement. Might be null.
        /// </summary>
        public NamedString Error { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has a base unit context.
        /// </summary>
        public bool HasBaseUnitContext { get { return BaseUnitContext != null; } }

        /// <summary>
        /// Gets a value indicating whether this instance has an error.
        /// </summary>
        public bool HasError { get { return Error != null; } }

        /// <summary>
        /// Gets the value with the specified key.
        /// </summary>
        /// <param name="key">The key of the value.</param>
        /// <returns>Returns the value. If no value with the specified key is found, the returned value is <see langword="null"/>.</returns>
        public MeasurementItem this[string key]
        {
            // The first item with a matching key wins, so duplicate keys hide later items. An
            // unknown key returns null instead of throwing.
            get { return this.FirstOrDefault(t => t.Key == key); }
        }

        /// <summary>
        /// Initializes a new instance. The new instance contains the data of a device measurement.
        /// </summary>
        /// <param name="id">The unique instance id.</param>
        /// <param name="dateTime">The date time of this measurement in universal time.</param>
        /// <param name="type">The type of this measurement.</param>
        /// <param name="sensorKey">The sensor key.</param>
        /// <param name="sensorName">The sensor name that performed this measurement.</param>
        /// <param name="metadata">Metadata containing sensor/External sensor information. See <see cref="Measurement.Metadata"/>.</param>
        /// <param name="debugMetadata">Metadata containing sensor/External sensor debug information. Debug data contains diagnostics and development information. See <see cref="Measurement.DebugMetadata"/></param>
        /// <param name="settings">Settings that were used during the measurement. See <see cref="Measurement.Settings"/> </param>
        /// <param name="items">The actual measurement result values. See <see cref="Measurement.Items"/>.</param>
        /// <param name="baseUnitContext">Base unit context. Might be <see langword="null"/>. See <see cref="Measurement.BaseUnitContext"/>.</param>
        /// <param name="error">Last error that occured during this measurement. Might be <see langword="null"/>. See <see cref="Measurement.Error"/>.</param>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="id"/> is null or parameter <paramref name="sensorKey"/> is null or parameter <paramref name="sensorName"/> is null or parameter <paramref name="metadata"/> is null or parameter <paramref name="settings"/> is null or <paramref name="items"/> contains null or parameter <paramref name="items"/> is null</exception>
        internal Measurement(
            string id,
            DateTime dateTime,
            MeasurementType type, 
            string sensorKey,
            string sensorName,
            Metadata metadata,
            Metadata debugMetadata,
            Collection<NamedString> settings,
            Collection<MeasurementItem> items,
            BaseUnitContext baseUnitContext = null,
            NamedString error = null)
        {
            // DebugMetadata, BaseUnitContext and Error may be null. The other reference arguments
            // may not, and the settings and items collections may not contain null.
            if (id == null) throw new ArgumentNullException("id");
            if (sensorKey == null) throw new ArgumentNullException("sensorKey");
            if (sensorName == null) throw new ArgumentNullException("sensorName");
            if (metadata == null) throw new ArgumentNullException("metadata");
            if (settings == null || settings.Contains(null)) throw new ArgumentNullException("settings");
            if (items == null || items.Contains(null)) throw new ArgumentNullException("items");

            Id = id;
            DateTime = dateTime;
            Type = type;
            SensorKey = sensorKey;
            SensorName = sensorName;
            Metadata = metadata;
            DebugMetadata = debugMetadata;
            // ReadOnlyCollection wraps the caller's collection without copying it. Anyone who
            // still holds settings or items can change what this instance exposes.
            Settings = new ReadOnlyCollection<NamedString>(settings);
            Items = new ReadOnlyCollection<MeasurementItem>(items);
            BaseUnitContext = baseUnitContext;
            Error = error;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="MeasurementItem"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="System.Collections.Generic.IEnumerator{MeasurementItem}" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<MeasurementItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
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
            Measurement other = obj as Measurement;
            if (other == null) return false;

            // The letter f is skipped in these local names, and all eleven results are combined
            // below.
            var a = other.Id == Id;
            var b = other.DateTime.Equals(DateTime);
            var c = other.Type == Type;
            var d = other.SensorKey == SensorKey;
            var e = other.SensorName == SensorName;
            var g = other.Metadata.Equals(Metadata);
            // The nullable members are compared through other's instance only when it is non-null.
            // If both sides are null they count as equal, and if only one side is null they do
            // not.
            var h = other.DebugMetadata == null ? DebugMetadata == null : other.DebugMetadata.Equals(DebugMetadata);
            // Settings and items must match in the same order. The same elements in a different
            // order make the measurements unequal.
            var i = other.Settings.SequenceEqual(Settings);
            var j = other.Items.SequenceEqual(Items);
            var k = other.BaseUnitContext == null ? BaseUnitContext == null : other.BaseUnitContext.Equals(BaseUnitContext);
            var l = other.Error == null ? Error == null : other.Error.Equals(Error);

            return a && b && c && d && e && g && h && i && j && k && l;
        }

        /// <summary>
        /// Computes the hash code for the current instance.
        /// </summary>
        /// <returns>
        /// An integer that is a hash code for the current instance of this object.
        /// </returns>
        public override int GetHashCode()
        {
            // Equal measurements always share an Id, so hashing the Id alone is consistent with
            // Equals.
            return Id.GetHashCode();
        }
    }
}
