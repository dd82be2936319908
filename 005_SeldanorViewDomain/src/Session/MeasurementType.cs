namespace Seldanor.View.Domain.Session
{
    /// <summary>
    /// Tells how a measurement's content came about: from a template file, filled in later, or
    /// complete.
    /// </summary>
    public enum MeasurementType
    {
        /// <summary>
        /// measurement belongs to a session loaded from file wich has given columns/guide values for edit.
        /// </summary>
        Template,
        /// <summary>
        /// measurement belongs to a session loaded from file which misses some measurement values.
        /// The measurement get's filled by the instrument
        /// </summary>
        Progressed,
        /// <summary>
        /// measurement is either newly created or all states are set and the the measurement is complete
        /// </summary>
        Completed
    }
}
