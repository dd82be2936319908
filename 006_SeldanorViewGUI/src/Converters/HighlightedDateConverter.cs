using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Seldanor.View.GUI.Converters
{
    /// <summary>
    /// Tells a day button of a HighlightableCalendar whether its date is one of the calendar's
    /// HighlightedDates. Values: the day's DateTime, then the collection of dates; a third value
    /// (the collection's Count) only makes the binding re-evaluate as dates are added.
    /// </summary>
    public sealed class HighlightedDateConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2 || !(values[0] is DateTime) || !(values[1] is IEnumerable<DateTime> dates))
                return false;

            // The dates may carry a time of day (a session's start), so only the day is compared.
            var day = ((DateTime)values[0]).Date;
            return dates.Any(date => date.Date == day);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
