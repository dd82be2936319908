/*
 * Holds the state that one calibration slider binds to: the chosen factor, its bounds and title,
 * and the preview reading with its unit or error text. Setters of derived display values also
 * raise change notifications for the formatted strings, so text bindings refresh when the
 * underlying value changes. SampleSliderSettingViewModel is a plain class with the same member
 * names and fixed literal values, and it raises no notifications.
 */
using System.Globalization;

namespace Seldanor.View.GUI.ViewModels
{
    public class SliderSettingViewModel : ViewModelBase
    {
        double sliderValue;
        decimal calibratedValue;
        string sliderTitle;
        string unit;
        string errorValue;


        public double Value
        {
            get => sliderValue;
            set
            {
                // Setting a value does not clamp it to Minimum or Maximum. The owner of the slider
                // is responsible for keeping it in range.
                sliderValue = value;
                OnPropertyChanged(nameof(this.Value));
                OnPropertyChanged(nameof(this.ValueFormatted));

            }
        }
        /// <summary>
        /// Two decimals in the current culture, so 1.046 reads as "1.05", or as "1,05" where the
        /// comma is the decimal separator.
        /// </summary>
        public string ValueFormatted => Value.ToString("F2", System.Globalization.CultureInfo.CurrentCulture)??"";
        public string MinimumFormatted => Minimum.ToString("F2", System.Globalization.CultureInfo.CurrentCulture) ??"";
        public string MaximumFormatted => Maximum.ToString("F2", System.Globalization.CultureInfo.CurrentCulture) ?? "";
        /// <summary>
        /// The midpoint label is fixed at 1.00 and does not follow Minimum or Maximum.
        /// </summary>
        public string MidFormatted => 1.0.ToString("F2", System.Globalization.CultureInfo.CurrentCulture) ;

        public string SliderTitle
        {
            get => sliderTitle;
            set
            {
                sliderTitle = value;
                OnPropertyChanged(nameof(this.SliderTitle));
            }
        }
        /// <summary>
        /// Minimum and Maximum raise no change notification, so they have to be set before a view
        /// reads them.
        /// </summary>
        public double Minimum { get; set; }
        public double Maximum { get; set; }

        public decimal CalibratedValue
        {
            get => calibratedValue;
            set
            {
                calibratedValue = value;
                OnPropertyChanged(nameof(this.CalibratedValue));
                OnPropertyChanged(nameof(this.CalibratedValueFormatted));
            }
        }

        public string Unit
        {
            get => unit;
            set
            {
                unit = value;
                OnPropertyChanged(nameof(this.Unit));
                OnPropertyChanged(nameof(this.CalibratedValueFormatted));
            }
        }

        public string ErrorValue
        {
            get => errorValue;
            set
            {
                errorValue = value;
                OnPropertyChanged(nameof(this.ErrorValue));
                OnPropertyChanged(nameof(this.CalibratedValueFormatted));
            }
        }

        public string CalibratedValueFormatted
        {
            get
            {
                // Non-empty error text replaces the reading entirely. Otherwise the value is shown
                // with two decimals and the unit, so 40.2 with "mrem/h" becomes "40.20 mrem/h".
                if (!string.IsNullOrEmpty(errorValue))
                    return errorValue;

                return CalibratedValue.ToString("F2", System.Globalization.CultureInfo.CurrentCulture) + " " + Unit;
            }
        }
    }



    /// <summary>
    /// Every formatted member here is a literal and is not derived from Value, Minimum or Maximum.
    /// Changing those properties leaves the displayed strings unchanged.
    /// </summary>
    public class SampleSliderSettingViewModel
    {
        public string SliderTitle { get; set; } = "Geiger-Müller pancake calibration factor (GM CF)";
        public double Minimum { get; set; } = 0.8;
        public double Maximum { get; set; } = 1.2;
        public double Value { get; set; } = 1.02;
        public string ValueFormatted => "1,02";
        public string MinimumFormatted => "0,80";
        public string MaximumFormatted => "1,20";
        public string MidFormatted => "1,00";
        public string CalibratedValue { get; set; } = "40.2";
        public string Unit { get; set; } = "mrem/h";

        public string CalibratedValueFormatted => CalibratedValue + " " + Unit;
    }
}
