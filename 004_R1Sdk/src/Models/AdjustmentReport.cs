/*
 * A get-only holder for the adjusted counts and an array of mean diode values;
 * AdjustmentReportParameters fills the array with four entries.
 */
namespace R1Sdk.Models
{
    public class AdjustmentReport
    {
        public float AdjustedCounts { get; }
        public float[] MeanDiodeLsb { get; }

        public AdjustmentReport(float adjustedCounts, float[] meanDiodeLsb)
        {
            AdjustedCounts = adjustedCounts;
            MeanDiodeLsb = meanDiodeLsb;
        }
    }
}
