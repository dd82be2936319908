using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace X2Sdk.Models
{
    /// <summary>
    /// Represents the value selection for the sensor panels.
    /// </summary>
    public class PanelLayout
    {
        /// <summary>
        /// Gets the key of the sensor for this panel.
        /// </summary>
        public string SensorKey { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the number of columns per row (layout).
        /// </summary>
        public uint ColumnsPerRow { get; private set; }

        /// <summary>
        /// Gets the scale of the font that is used for value representations.
        /// </summary>
        public float FontScale { get; private set; }

        /// <summary>
        /// Gets the value keys to present.
        /// </summary>
        public ReadOnlyCollection<string> Keys { get; private set; }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="sensorKey">The key of the sensor.</param>
        /// <param name="name">The name.</param>
        /// <param name="columnsPerRow">The number of columns per row (layout).</param>
        /// <param name="fontScale">The scale of the font that is used for value representations.</param>
        /// <param name="keys">The value keys to present.</param>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="sensorKey"/> is null or parameter <paramref name="name"/> is null or parameter <paramref name="keys"/> contains null or parameter <paramref name="keys"/> is null.</exception>.
        internal PanelLayout(string sensorKey, string name, uint columnsPerRow, float fontScale, Collection<string> keys)
        {
            // Nothing restricts columnsPerRow or fontScale, so zero columns and zero or negative
            // scales are accepted.
            if (sensorKey == null) throw new System.ArgumentNullException("sensorKey");
            if (name == null) throw new System.ArgumentNullException("name");
            if (keys == null || keys.Contains(null)) throw new System.ArgumentNullException("keys");

            SensorKey = sensorKey;
            Name = name;
            ColumnsPerRow = columnsPerRow;
            FontScale = fontScale;
            // The keys are wrapped, not copied, and their order matters for Equals.
            Keys = new ReadOnlyCollection<string>(keys);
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
            PanelLayout other = obj as PanelLayout;
            if (other == null) return false;

            var a = SensorKey.Equals(other.SensorKey);
            var b = Name.Equals(other.Name);
            var c = ColumnsPerRow == other.ColumnsPerRow;
            // Font scales closer than 0.000001 count as equal. Because GetHashCode leaves the
            // scale out, this tolerance does not break the hash contract.
            var d = Math.Abs(FontScale - other.FontScale) < 0.000001;
            var e = Keys.SequenceEqual(other.Keys);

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
            // Name, ColumnsPerRow and FontScale are left out of the hash. Equal layouts still hash
            // alike.
            var hash = SensorKey.GetHashCode();

            // The key hashes are XORed, so reordering the keys does not change the hash and a key
            // that appears twice cancels itself. For example, keys a, b, a hash the same as b
            // alone.
            return Keys.Aggregate(hash, (current, key) => current ^ key.GetHashCode());
        }
    }
}
