using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Seldanor.View.Domain.InstrumentCommunication;

namespace Seldanor.View.GUI.Converters
{
    /// <summary>
    /// Shows the live value of a sensor as value and unit. The binding values are the sensor's key
    /// and the session's latest live values by sensor key; a sensor without one shows nothing.
    /// </summary>
    public sealed class LiveValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var liveValues = values[1] as IDictionary<string, LiveValue>;
            if (!(values[0] is string sensorKey) || liveValues == null || !liveValues.TryGetValue(sensorKey, out var liveValue))
            {
                return string.Empty;
            }

            return liveValue.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
