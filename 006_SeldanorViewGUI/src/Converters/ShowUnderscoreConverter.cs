/*
 * Doubles each underscore so that WPF access text shows it literally instead of as an access key
 * marker; ConvertBack halves them again, and non-strings give null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Seldanor.View.GUI.Converters
{
    public class ShowUnderscoreConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.Replace("_", "__");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as string)?.Replace("__", "_");
        }
    }
}
