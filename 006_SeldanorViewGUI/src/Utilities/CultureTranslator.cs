using System;
using System.Globalization;
using System.Text;

namespace Seldanor.View.GUI.Utilities
{
    public static class CultureTranslator
    {
        /// <summary>
        ///     Replaces the expected culture in a string with the culture of the program. E.g. "5,6" -> "5.6"
        /// </summary>
        /// <param name="str">String with errorInfo according to expected culture.</param>
        /// <returns>The string containing the correct expression of the expected culture.</returns>
        public static string ConvertStringWithNumbersToCurrentCulture(string str)
        {
            // Only single spaces separate tokens.
            var sArr = str.Split(' ');
            // The last token is never converted. In "5.6 mGy" the 5.6 changes, but in "dose 5.6"
            // it does not.
            for (var i = 0; i < sArr.Length - 1; i++)
            {
                double d;
                // Only tokens written with a '.' decimal point, an optional sign and an optional
                // exponent are treated as numbers. "5,6" is left as it is.
                if (double.TryParse(sArr[i], NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    // Keeps the decimals as written, so "5.60" becomes "5,60" in a comma culture
                    // rather than "5,6".
                    var decimals = CountDecimals(sArr[i]);
                    var formatString = CreateFormatStringFromDecimals(decimals);
                    sArr[i] = d.ToString(formatString, CultureInfo.CurrentCulture);
                }
            }

            // Every token, including the last, is followed by a space, so the result always ends
            // with one trailing space.
            var final = new StringBuilder();
            foreach (var s in sArr)
            {
                final.Append(s);
                final.Append(" ");
            }

            return final.ToString();
        }

        /// <summary>
        ///     Convert decimal value to current culture string.
        /// </summary>
        /// <param name="dec">The decimal value to convert.</param>
        /// <returns>Decimal value formatted with current culture.</returns>
        public static string ConvertDecimalToCurrentCultureString(decimal dec)
        {
            // G29 drops trailing zeros and reparsing lowers the decimal's scale, so 1.2300m is
            // shown as 1.23 in the current culture.
            if (decimal.TryParse(dec.ToString("G29", CultureInfo.InvariantCulture), NumberStyles.Number,
                CultureInfo.InvariantCulture, out var newDec))
                return newDec.ToString(CultureInfo.CurrentCulture);

            return dec.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        ///     Counts the number of decimals in numberstring. E.g. "5" -> 0, "5.31" -> 2, "5.3100" -> 4
        /// </summary>
        /// <param name="number">Number string to find the count of decimals.</param>
        /// <returns>The count of decimals in the numberstring.</returns>
        public static int CountDecimals(string number)
        {
            // Everything after the first dot counts, so "1.5E3" gives 3.
            var split = number.Split('.');
            return split.Length <= 1 ? 0 : split[1].Length;
        }

        /// <summary>
        ///     Create a format string based on number of decimals
        /// </summary>
        /// <param name="decimals">amount of decimals</param>
        /// <returns>string with format, eg. 0.123 becomes 0.000</returns>
        public static string CreateFormatStringFromDecimals(int decimals)
        {
            var returnString = "0";
            if (decimals == 0)
            {
                return returnString;
            }
            returnString += ".";
            for (var i = 0; i < decimals; i++)
            {
                returnString += "0";
            }

            return returnString;
        }
    }
}
