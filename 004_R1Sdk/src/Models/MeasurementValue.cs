/*
 * Pairs a number with its original text and unit. Error returns the text plus unit when the text
 * contains '<' or '>', and otherwise returns null.
 */
using System;
using System.Globalization;

namespace R1Sdk.Models
{
    public class MeasurementValue
    {
        public decimal? Value { get; }
        public bool HasValue => Value.HasValue;
        public string ValueString { get; }
        public string Unit { get; }
        public string Error => GetError();

        private readonly IFormatProvider usCulture = new CultureInfo("en-US");

        public MeasurementValue(decimal value, string valueString, string unit)
        {
            Value = value;
            ValueString = valueString;
            Unit = unit;
        }

        public MeasurementValue(string value, string unit)
        {
            // The text is parsed with en-US rules: "1.5" gives 1.5, while "<0.01" and "1,5" fail
            // and leave Value null. ValueString keeps the text either way.
            if (decimal.TryParse(value, NumberStyles.Float, usCulture, out decimal d))
                this.Value = d;
            ValueString = value;
            this.Unit = unit;
        }

        private string GetError()
        {
            if (string.IsNullOrEmpty(ValueString))
                return null;

            // Example: "<0.01" with unit "Gy" gives "<0.01 Gy".
            if (ValueString.IndexOfAny(new[] { '<', '>' }) >= 0)
                return ToString();


            return null;
        }

        public override string ToString()
        {
            return this.ValueString + " " + this.Unit;
        }
    }
}
