using R1Sdk.Commands;

namespace R1Sdk.Models
{
    /// <summary>
    /// Values come from the meter, so keep the numbers as they are.
    /// </summary>
    public enum MeasurementStoreReason
    {
        NotStored = 0,
        ButtonPress = 1,
        LidChange = 2,
        AutoPowerOff = 3,
        MeasurementError = 4,
        AutoMeasurementAfter24H = 5
    }

    /// <summary>
    /// Full is the name of a measurement in progress, Standard of a stored one that ends a
    /// measuring period, and EndOfHistory marks the end of the meter's history.
    /// </summary>
    public enum MeasurementType
    {
        Progressed = 0,
        Completed = 1,
        Full = Progressed,
        Standard = Completed,
        EndOfHistory = 2
    }
}
