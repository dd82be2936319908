/*
 * Turns a probe setting into display text for a one-way binding: an enum setting shows the name of
 * the entry whose key equals its value, a range setting is formatted by the settings view's
 * RangeSetting helper, a boolean maps to localized on/off strings, and numbers are adapted to the
 * current culture.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.Language;

namespace Seldanor.View.GUI.Converters
{
    public sealed class ProbeSettingToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Types are compared exactly, so a subclass of any of these settings falls through to
            // the empty string.
            if (value.GetType() == typeof(EnumSetting))
            {
                foreach (var entry in ((EnumSetting)value).Entries)
                {
                    // When no entry key matches, the loop ends and the final empty string is
                    // returned.
                    if (entry.Key.Equals(((EnumSetting)value).Value))
                    {
                        return CultureTranslator.ConvertStringWithNumbersToCurrentCulture(entry.Name);
                    }
                }
            }
            else if (value.GetType() == typeof(Seldanor.View.Domain.InstrumentCommunication.RangeSetting))
            {
                return CultureTranslator.ConvertStringWithNumbersToCurrentCulture(Seldanor.View.GUI.Views.Settings.RangeSetting.FormatSettingsValue((Seldanor.View.Domain.InstrumentCommunication.RangeSetting)value));
            }
            else if (value.GetType() == typeof(BooleanSetting))
            {
                return ((BooleanSetting)value).Value ? Strings.SettingOn : Strings.SettingOff;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
