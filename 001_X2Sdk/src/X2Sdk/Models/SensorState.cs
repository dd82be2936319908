using System;

namespace X2Sdk.Models
{
    /// <summary>
    /// Represents the state of a sensor.
    /// </summary>
    public class SensorState
    {
        /// <summary>
        /// Gets the key of the sensor.
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// Gets the name of the sensor.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the type of the sensor.
        /// </summary>
        public SensorType Type { get; private set; }

        /// <summary>
        /// Gets the status of the sensor.
        /// </summary>
        public SensorStatus Status { get; private set; }

        /// <summary>
        /// Both key and name must be non-null, because Equals and GetHashCode call methods on them
        /// without null checks.
        /// </summary>
        internal SensorState(string key, string name, SensorType type, SensorStatus status)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            Key = key;
            Name = name;
            Type = type;
            Status = status;
        }

        /// <summary>
        /// Two states are equal only when key, name, type and status all match; the hash uses the
        /// key alone, so equal states always share a hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as SensorState;
            if (other == null)
            {
                return false;
            }

            var keyEquals = Key.Equals(other.Key);
            var nameEquals = Name.Equals(other.Name);
            var typeEquals = Type.Equals(other.Type);
            var statusEquals = Status.Equals(other.Status);

            return keyEquals && nameEquals && typeEquals && statusEquals;
        }

        public override int GetHashCode()
        {
            // States with the same key but a different status share a bucket, which keeps hashing
            // consistent with Equals.
            return Key.GetHashCode();
        }
    }
}
