/*
 * One live reading for a sensor key and an item key, with a ToString that formats it for display.
 */
using Seldanor.View.Domain.Session;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class LiveValue
    {
        public string SensorKey { get; }

        public string ItemKey { get; }

        public MeasurementValue Value { get; }

        public LiveValue(string sensorKey, string itemKey, MeasurementValue value)
        {
            SensorKey = sensorKey;
            ItemKey = itemKey;
            Value = value;
        }

        public override string ToString()
        {
            // A missing number shows as dashes followed by the unit. A null MeasurementValue
            // leaves just the dashes and a space.
            if (Value == null || !Value.Value.HasValue)
            {
                return "--- " + Value?.Unit;
            }
            return string.Format("{0} {1}", Value.Value, Value.Unit);
        }
    }
}
