/*
 * Rescales a DoseLengthProduct value by 1/1000 and labels it "Gycm", returning value and unit as a
 * two-element object array; other keys pass through unchanged.
 */
using Seldanor.View.Domain.Session;

namespace Seldanor.View.Domain.ExcelConnection
{
    public class PrefixForDoseLengthProduct
    {
        public static object[] ChangePrefixForDoseLengthProduct(MeasurementValue measurementValue, string doseLengtProduct = "DoseLengthProduct")
        {
            const int factor = 1000;

            if (measurementValue.Key != doseLengtProduct)
                return new object[] { measurementValue.Value, measurementValue.Unit };

            return new object[2] { measurementValue.Value / factor, "Gycm" };
        }
    }
}
