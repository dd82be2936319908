namespace X2Sdk.Models
{
    /// <summary>
    /// Represents an action on a sensor that can be started.
    /// </summary>
    public class SensorAction
    {
        /// <summary>
        /// Gets the key.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets a value that indicates whether the action can be started.
        /// </summary>
        public bool Available { get; }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="name">The name.</param>
        /// <param name="available">Available.</param>
        public SensorAction(string key, string name, bool available)
        {
            Key = key;
            Name = name;
            Available = available;
        }
    }
}
