/*
 * A get-only holder for one diode report: sample count, tick counter, report interval, status
 * byte, four signed diode readings, a GM count and an ADC temperature. All are stored exactly as
 * passed, with no conversion or checks.
 */
namespace R1Sdk.Models
{
    public class DiodeReport
    {
        public ushort TotalSampleCount { get; }
        public uint Ticks { get; }
        public ushort ReportInterval { get; }
        public byte Status { get; }
        public int DiodeLsb1 { get; }
        public int DiodeLsb2 { get; }
        public int DiodeLsb3 { get; }
        public int DiodeLsb4 { get; }
        public ushort GmCount { get; }
        public float AdcTemperature { get; }

        /// <summary>
        /// The four diode values share type int, and sample count, interval and GM count share
        /// ushort, so swapped arguments are not caught by the compiler.
        /// </summary>
        public DiodeReport(ushort totalSampleCount, uint ticks, ushort reportInterval, byte status, int diodeLsb1, int diodeLsb2,
            int diodeLsb3, int diodeLsb4, ushort gmCount, float adcTemperature)
        {
            this.TotalSampleCount = totalSampleCount;
            this.Ticks = ticks;
            this.ReportInterval = reportInterval;
            this.Status = status;
            this.DiodeLsb1 = diodeLsb1;
            this.DiodeLsb2 = diodeLsb2;
            this.DiodeLsb3 = diodeLsb3;
            this.DiodeLsb4 = diodeLsb4;
            this.GmCount = gmCount;
            this.AdcTemperature = adcTemperature;
        }
    }
}
