/*
 * Decides visibility from two bound values. The result is Visible only when the first value is the
 * very object held as the first item of the ItemCollection passed second, and Collapsed in every
 * other case.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace Seldanor.View.GUI.Converters
{
    public sealed class SettingToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Count() != 2 || values[0] == null || values[1] == null)
                return Visibility.Collapsed;

            var items = values[1] as ItemCollection;
            if (items == null)
                return Visibility.Collapsed;
            if (items.Count == 0)
                return Visibility.Collapsed;

            // == on object compares references, so an equal but separate object still gives
            // Collapsed.
            if (values[0] == items.GetItemAt(0))
                return Visibility.Visible;
            return Visibility.Collapsed;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
