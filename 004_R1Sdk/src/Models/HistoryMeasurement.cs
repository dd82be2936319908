/*
 * An empty class with only a public parameterless constructor and no data members.
 */
namespace R1Sdk.Models
{
    public class HistoryMeasurement
    {
        public HistoryMeasurement() { }
    }
}
