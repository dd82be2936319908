namespace X2Sdk.Models
{
    /// <summary>
    /// Contains a measurement value that is derived from a live series.
    /// </summary>
    public class LiveValue
    {
        /// <summary>
        /// The sensor key.
        /// </summary>
        public string SensorKey { get; }

        /// <summary>
        /// The item key.
        /// </summary>
        public string ItemKey { get; }

        /// <summary>
        /// The measured value.
        /// </summary>
        public MeasuredValue Value { get; }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="sensorKey">The sensor key.</param>
        /// <param name="itemKey">The item key.</param>
        /// <param name="value">The value.</param>
        public LiveValue(string sensorKey, string itemKey, MeasuredValue value)
        {
            // No argument is checked here, so any key or value may be null.
            SensorKey = sensorKey;
            ItemKey = itemKey;
            Value = value;
        }
    }
}
