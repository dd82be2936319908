using System;
using System.Globalization;
using System.Windows.Data;

namespace Seldanor.View.GUI.Converters
{
    /// <summary>
    /// Shows the time of day of a DateTime in the long time format of the culture (the current
    /// culture when none is given); anything else gives an empty string.
    /// </summary>
    public sealed class DateTimeToTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime))
            {
                return string.Empty;
            }

            return ((DateTime)value).ToString("T", culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
