namespace X2Sdk.Models
{
    /// <summary>
    /// Represents a sensor action that toggles between two states.
    /// </summary>
    /// <seealso cref="X2Sdk.Models.SensorAction" />
    public class ToggleSensorAction : SensorAction
    {
        /// <summary>
        /// Gets the name of the On action.
        /// </summary>
        public string OnName { get; }

        /// <summary>
        /// Gets the name of the Off action.
        /// </summary>
        public string OffName { get; }

        /// <summary>
        /// Gets the current state of the action. True is On, false is Off.
        /// </summary>
        public bool State { get; }

        /// <summary>
        /// The key, name and availability go to the base action; State holds true for On and false
        /// for Off.
        /// </summary>
        public ToggleSensorAction(string key, string name, bool available, string onName, string offName, bool state)
            : base(key, name, available)
        {
            this.OnName = onName;
            this.OffName = offName;
            this.State = state;
        }
    }
}
