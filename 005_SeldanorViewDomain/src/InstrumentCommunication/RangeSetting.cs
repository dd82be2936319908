/*
 * A named numeric setting with its current value, a Min to Max range, a Step size and a display
 * unit.
 */
namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class RangeSetting : KeyAndName
    {
        public decimal Value { get; set; }

        public decimal Min { get; set; }

        public decimal Step { get; set; }

        public decimal Max { get; set; }

        public string Unit { get; set; }
    }
}
