/*
 * A get-only holder for three flags plus percentage and peak. BarReportParameters builds it with
 * all three flags false and the two floats taken from the response.
 */
namespace R1Sdk.Models
{
    public class BarReport
    {
        public bool Error { get; }
        public bool Saturated { get; }
        public bool Alarm { get; }
        public float Percentage { get; }
        public float Peak { get; }

        public BarReport(bool error, bool saturated, bool alarm, float percentage, float peak)
        {
            this.Error = error;
            this.Saturated = saturated;
            this.Alarm = alarm;
            this.Percentage = percentage;
            this.Peak = peak;
        }
    }
}
