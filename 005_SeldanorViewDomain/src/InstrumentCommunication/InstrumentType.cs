namespace Seldanor.View.Domain.InstrumentCommunication
{

    /// <summary>
    /// Different supported Instrument types
    /// </summary>
    public enum InstrumentType
    {
        X2,
        R1,
        /// <summary>
        /// Other is a connected but unrecognised type; NotAvailable means no instrument.
        /// </summary>
        Other,
        NotAvailable,
        // The name the GUI uses for a session without an instrument type.
        Undefined = NotAvailable
    }
}
