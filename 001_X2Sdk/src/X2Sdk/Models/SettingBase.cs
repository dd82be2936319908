using System;
using System.ComponentModel;

namespace X2Sdk.Models
{
    /// <summary>
    /// Represents the base class for all sensor setting types.
    /// </summary>
    /// <typeparam name="T">The setting value.</typeparam>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SettingBase<T> : INotifyPropertyChanged, ISettingBase
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the unique key.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        private T value;

        /// <summary>
        /// Gets the setting value. Cannot be <see langword="null"/>.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">parameter <paramref name="value"/> is null</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">parameter <paramref name="value"/> is out of range</exception>
        public virtual T Value
        {
            get { return value; }
            set
            {
                // The cast to object lets the null check compile for any T. For value types such
                // as bool or double it never throws.
                if ((object)value == null) throw new ArgumentNullException("value");
                // Derived setters validate before calling this, so the value is stored only after
                // it passes those checks.
                this.value = value;

                // The handler is copied to a local first, so an unsubscribe on another thread
                // cannot null it between the check and the call. The event fires on every
                // assignment, even when the value does not change.
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("Value"));
            }
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <exception cref="System.ArgumentNullException">parameter <paramref name="key"/> is null or parameter <paramref name="name"/> is null.</exception>
        internal SettingBase(string key, string name)
        {
            if (key == null) throw new ArgumentNullException("key");
            if (name == null) throw new ArgumentNullException("name");

            Key = key;
            Name = name;
        }
    }
}
