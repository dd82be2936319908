namespace R1Sdk.Models
{
    /// <summary>
    /// A get-only holder for a GM report: sample count, tick counter, report interval, status byte
    /// and an array of counts. The array is kept as given, with no copy and no length check.
    /// </summary>
    public class GmReport
    {
        public ushort TotalSampleCount { get; }
        public uint Ticks { get; }
        public ushort ReportInterval { get; }
        public byte Status { get; }
        public ushort[] Counts { get; }

        public GmReport(ushort totalSampleCount, uint ticks, ushort reportInterval, byte status, ushort[] counts)
        {
            this.TotalSampleCount = totalSampleCount;
            this.Ticks = ticks;
            this.ReportInterval = reportInterval;
            this.Status = status;
            this.Counts = counts;
        }
    }
}
