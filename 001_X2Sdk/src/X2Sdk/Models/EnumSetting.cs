using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace X2Sdk.Models
{
    /// <summary>
    /// Entry of an enum setting.
    /// </summary>
    public class EnumSettingEntry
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
        /// Initializes a new instance.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="System.ArgumentNullException">parameter <paramref name="key"/> is null or parameter <paramref name="name"/> is null.</exception>
        internal EnumSettingEntry(string key, string name)
        {
            if (key == null) throw new ArgumentNullException("key");
            if (name == null) throw new ArgumentNullException("name");

            Key = key;
            Name = name;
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
            EnumSettingEntry other = obj as EnumSettingEntry;
            // Entries are equal by key alone, so the display name does not affect membership
            // checks in EnumSetting.
            return other != null && Key.Equals(other.Key);
        }

        /// <summary>
        /// Computes the hash code for the current instance.
        /// </summary>
        /// <returns>
        /// An integer that is a hash code for the current instance of this object.
        /// </returns>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }

    /// <summary>
    /// Represents an enum setting.
    /// </summary>
    public class EnumSetting : SettingBase<EnumSettingEntry>
    {
        /// <summary>
        /// Gets the entries available for this enum setting.
        /// </summary>
        public ReadOnlyCollection<EnumSettingEntry> Entries { get; private set; }

        /// <summary>
        /// Gets or sets the setting value. Cannot be <see langword="null"/>.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">parameter <paramref name="value"/> is null</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">parameter <paramref name="value"/> is out of range</exception>
        public override EnumSettingEntry Value
        {
            get { return base.Value; }
            set
            {
                // Contains uses key equality, so an entry with a matching key but a different name
                // is accepted and stored as given. A null value fails this check first and throws
                // ArgumentException instead of the ArgumentNullException from the base setter.
                if (!Entries.Contains(value)) throw new ArgumentException("value is not in the list of entries.");
                base.Value = value;
            }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="entries">The possible entries.</param>
        /// <exception cref="System.ArgumentNullException">parameter <paramref name="key"/> is null or parameter <paramref name="name"/> is null or parameter <paramref name="entries"/> is null or parameter <paramref name="entries"/> contains <see langword="null" />.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">parameter <paramref name="value"/> is out of range</exception>
        internal EnumSetting(string key, string name, EnumSettingEntry value, Collection<EnumSettingEntry> entries) : base(key, name)
        {
            if (entries == null || entries.Contains(null)) throw new ArgumentNullException("entries");

            // Entries must be assigned before Value, because the setter checks membership against
            // them.
            Entries = new ReadOnlyCollection<EnumSettingEntry>(entries);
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
            EnumSetting other = obj as EnumSetting;
            if (other == null) return false;

            var a = Key.Equals(other.Key);
            // The selected entry and the whole entry list are compared by key and in order.
            var b = Value.Equals(other.Value);
            var c = Entries.SequenceEqual(other.Entries);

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
            // Both parts of the hash are also compared by Equals, so equal settings hash alike.
            return Key.GetHashCode() ^ Value.GetHashCode();
        }
    }
}
