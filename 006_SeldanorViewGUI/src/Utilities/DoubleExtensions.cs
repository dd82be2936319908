/*
 * Turns a double into a decimal rounded to a given count of significant digits, optionally capped
 * at a number of decimals, by building a custom format string of zeros and parsing the formatted
 * text back with the invariant culture. The second method first snaps values closer to zero than
 * an epsilon to exactly zero.
 */
using System;
using System.Globalization;
using System.Text;

namespace Seldanor.View.GUI.Utilities
{
    public static class DoubleExtensions
    {
        public static decimal DecimalWithSignificantDigits(this double number, int significantDigits,
            int maxDecimals = -1)
        {
            // With no significant-digit limit the value is cut, not rounded, after maxDecimals
            // places; e.g. 3.14159 with maxDecimals 2 keeps the first 1+1+2 characters, "3.14".
            if (significantDigits < 1)
            {
                var numberString = ((decimal)number).ToString(CultureInfo.InvariantCulture);
                var indexOfDot = numberString.IndexOf('.');
                if (maxDecimals < 0 || indexOfDot < 0)
                    return decimal.Parse(numberString, CultureInfo.InvariantCulture);

                numberString = numberString.Substring(0, Math.Min(1 + indexOfDot + maxDecimals, numberString.Length));
                return decimal.Parse(numberString, CultureInfo.InvariantCulture);
            }

            // Set the count of digits before the dot and after the dot
            var digitsBeforeDot = 0;
            var tmp = number;
            // Counts the integer digits, e.g. 123.4 gives 3; the infinity check stops a loop that
            // would never end, since infinity divided by 10 stays infinite.
            while (Math.Abs(tmp) >= 1 && !double.IsInfinity(tmp))
            {
                digitsBeforeDot++;
                tmp = tmp / 10.0d;
            }

            int digitsAfterDot;
            // For values below 1 the zeros right after the dot are added, so 0.00456 with 2
            // significant digits gives 2 zeros, 4 decimals and "0.0046".
            if (digitsBeforeDot == 0)
            {
                var decimals = number - Math.Truncate(number);
                var zeroesAfterDot = 0;
                decimals *= 10.0;
                while (Math.Abs(decimals) < 1.0 && Math.Abs(decimals) > 0.0)
                {
                    zeroesAfterDot++;
                    decimals *= 10.0;
                }

                digitsAfterDot = Math.Max(0, significantDigits - digitsBeforeDot + zeroesAfterDot);
            }
            else
                digitsAfterDot = Math.Max(0, significantDigits - digitsBeforeDot);

            // Format which will define the precision
            var precisionFormat = new StringBuilder();
            // At least one zero goes before the dot, so fractions print as "0.x".
            precisionFormat.Append('0', Math.Max(1, digitsBeforeDot));
            var digitCount = maxDecimals >= 0 ? Math.Min(maxDecimals, digitsAfterDot) : digitsAfterDot;
            if (digitCount > 0)
            {
                precisionFormat.Append('.');
                precisionFormat.Append('0', digitCount);
            }

            // Round the number down to the wanted significance (and decimals)
            var parsedWithPrecision = number.ToString(precisionFormat.ToString(), CultureInfo.InvariantCulture);
            return decimal.Parse(parsedWithPrecision, CultureInfo.InvariantCulture);
        }

        public static decimal DecimalWithSignificantDigitsLe(this double number, int significantDigits,
            double lowestEpsilon, int maxDecimals = -1)
        {
            // E.g. 1e-9 with an epsilon of 1e-6 becomes 0.
            var potentiallyCorrectedNumber = Math.Abs(number) < lowestEpsilon ? 0.0 : number;

            return DecimalWithSignificantDigits(potentiallyCorrectedNumber, significantDigits, maxDecimals);
        }
    }
}
