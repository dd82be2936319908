using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using R1Sdk.Device;
using R1Sdk.Models;
using Strings = Seldanor.View.Language.Strings;

namespace Seldanor.View.Domain.Session
{
    /// <summary>
    /// Construct a measurement object for the main application from
    /// a measurement object that comes from the SDK
    /// </summary>
    public static class R1MeasurementParser
    {
        #region const strings
        public const string KeyDose = "R1Dose";
        public const string KeyDoseRate = "R1DoseRate";
        public const string KeyDoseRatePeak = "R1DoseRatePeak";
        public const string KeyCfDate = "CfDate";
        public const string KeyGmCfPercent = "GmCfPercent";
        public const string KeySsCfPercent = "SsCfPercent";
        public const string ValueNameDose = "Accumulated";
        public const string ValueNameDoseRate = "Rate";
        public const string ValueNameDoseRatePeak = "Peak rate";
        public const string ValueNameMeanEnergy = "Mean photon energy";
        #endregion
        /// <summary>
        /// Return the fixed value name
        /// </summary>
        /// <param name="originalKey">the original unit system we try to convert from</param>
        /// <returns>the new key name</returns>
        private static string KeyForPanel(string originalKey)
        {
            // Every unit variant of the same quantity maps to one panel key, so layouts stay the
            // same whatever unit the device reports.
            switch (originalKey)
            {
                case "AIR_KERMA_DOSE_RATE":
                case "H_STAR_10_DOSE_RATE":
                case "COUNT_RATE":
                    return KeyDoseRate;

                case "AIR_KERMA_DOSE":
                case "H_STAR_10_DOSE":
                case "COUNTS":
                    return KeyDose;

                case "AIR_KERMA_DOSE_RATE_PEAK":
                case "H_STAR_10_DOSE_RATE_PEAK":
                case "COUNT_RATE_PEAK":
                    return KeyDoseRatePeak;

                default:
                    return originalKey;
            }
        }

        /// <summary>
        /// Converts the incoming unit system key to a new key which is recognized by the application
        /// </summary>
        /// <param name="originalKey">the original unit system we try to convert from</param>
        /// <param name="originalName">the name of the unit system</param>
        /// <returns>the new key we try to convert to</returns>
        private static string KeyToMeasurementValueName(string originalKey, string originalName)
        {
            // The item name is ignored; unknown keys fall back to the raw key as the display name.
            switch (originalKey)
            {
                case "AIR_KERMA_DOSE_RATE": 
                case "H_STAR_10_DOSE_RATE":
                case "COUNT_RATE":
                    return ValueNameDoseRate;

                case "AIR_KERMA_DOSE": 
                case "H_STAR_10_DOSE":    
                case "COUNTS":
                    return ValueNameDose;

                case "AIR_KERMA_DOSE_RATE_PEAK": 
                case "H_STAR_10_DOSE_RATE_PEAK":
                case "COUNT_RATE_PEAK":
                    return ValueNameDoseRatePeak;

                case "MEAN_ENERGY":
                    return ValueNameMeanEnergy;

                default:
                    return originalKey;
            }
        }

        /// <summary>
        /// Return if the key is equal to a r1 rate key
        /// </summary>
        /// <param name="key">the key to search for</param>
        /// <returns>if the key [ConstKeyDoseRate] is equal to the key </returns>
        public static bool IsR1Rate(string key)
        {
            return key == KeyDoseRate;
        }

        /// <summary>
        /// Return if the key is equal to a r1 rate key
        /// </summary>
        /// <param name="key">the key to search for</param>
        /// <returns>if the key is equal to a r1 rate key</returns>
        public static bool IsOldKeyForR1Rate(string key)
        {
            return key == "AIR_KERMA_DOSE_RATE" ||
                   key == "H_STAR_10_DOSE_RATE" ||
                   key == "COUNT_RATE";
        }

        #region Parsers
        /// <summary>
        /// Parse a full measurement from SDK format to the main application format
        /// </summary>
        /// <param name="measurement">A measurement object to parse</param>
        /// <param name="device">the device which holds a measurement</param>
        /// <param name="productionInfo">the production info which contains data about the device</param>
        /// <returns>the new measurement object</returns>
        public static R1Measurement ParseR1MeasurementReport(Measurement measurement, IDevice device, ProductionInfo productionInfo)
        {
            var waveforms = new List<Waveform>();
            var scaledValues = new List<MeasurementValue>();
            var unscaledValues = new List<MeasurementValue>();
            foreach (MeasurementItem item in measurement.Items)
            {
                // Convert scaled values
                var scaledValue = item.ScaledValue.Value;
                var scaledValueDigits = GetDigits(scaledValue);
                // The range error header is shown only when the device gave error text; the text
                // itself goes into the pair value.
                var error = string.IsNullOrEmpty(item.ScaledValue?.Error) ? null : Strings.MeasurementItem_RangeError_Header;
                scaledValues.Add(new MeasurementValue(
                    KeyToMeasurementValueName(item.Key, item.Name),
                    KeyForPanel(item.Key),
                    item.ScaledValue.Unit,
                    scaledValue,
                    scaledValueDigits,
                    new KeyValuePair<string, string>(error, item.ScaledValue.Error),
                    new Metadata(),
                    false
                    ));

                var unscaledValue = item.UnscaledValue?.Value;
                var unscaledValueDigits = GetDigits(unscaledValue);
                error = string.IsNullOrEmpty(item.UnscaledValue?.Error) ? null : Strings.MeasurementItem_RangeError_Header;
                unscaledValues.Add(new MeasurementValue(
                    KeyToMeasurementValueName(item.Key, item.Name),
                    KeyForPanel(item.Key),
                    item.UnscaledValue?.Unit,
                    unscaledValue,
                    unscaledValueDigits,
                    new KeyValuePair<string, string>(error, item.UnscaledValue?.Error),
                    new Metadata(),
                    false));

                // Items without a waveform or unscaled value give null here and add no waveform.
                var waveform = CreateWaveform(item);
                if (waveform != null)
                {
                    waveforms.Add(waveform);
                }
            }

            // The device error string is kept only for a non-zero error code, and the general
            // error never has a name.
            var generalError = new KeyValuePair<string, string>(null, measurement.ErrorCode != 0 ? measurement.ErrorString : null);

            #region Header
            Metadata header = new Metadata
            {
                Data = new List<Metadata>
                {
                    new Metadata
                    {
                        Key = "BaseUnit",
                        Name = device.Name,
                        Text = $"#{device.SerialNumber}",
                        Data = new List<Metadata>()
                        {
                            // Fill in the "BaseUnit" section of the report header with the corresponding fields from the connected device
                            new Metadata
                            {
                                Key = "SerialNumber",
                                Name = Strings.MetaData452_SerialNumber,
                                Text = device.SerialNumber.ToString(),
                            },
                            new Metadata
                            {
                                Key = "FWVersion",
                                Name = Strings.MetaData452_Firmware,
                                Text = device.FirmwareInfo.FirmwareVersion,
                            },
                            new Metadata
                            {
                                Key = "Calibration",
                                Name = Strings.MetaData452_AdjustmentDate,
                                Text = productionInfo.AdjustmentTime.ToShortDateString(),
                            }
                        }
                    }
                }
            };

            if (measurement.CfEnabled)
            {
                // Calibration factor entries go into the BaseUnit section so
                // GetCalibrationFactorValue can find them among its children.
                header.Data[0].Data.Add(new Metadata
                {
                    Key = KeyCfDate,
                    Name = Strings.MetaData452_CfDate,
                    Text = measurement.CfAdjTime != null ? measurement.CfAdjTime.Value.ToShortDateString() :  string.Empty,
                });
                header.Data[0].Data.Add(new Metadata
                {
                    Key = KeyGmCfPercent,
                    Name = Strings.MetaData452_GmCfPercent,
                    Text = (measurement.GmCfPercent / 100.0).ToString("F2", CultureInfo.CurrentCulture)
                });
                header.Data[0].Data.Add(new Metadata
                {
                    Key = KeySsCfPercent,
                    Name = Strings.MetaData452_SsCfPercent,
                    Text = (measurement.SsCfPercent / 100.0).ToString("F2", CultureInfo.CurrentCulture)
                });
            }
            #endregion

            return new R1Measurement(
                measurement.Id,
                (int)measurement.MeasurementIndex,
                GetMeasurementType(measurement),
                measurement.Time,
                measurement.LidType.ToString(),
                LidTypeHelper.GetVisibleLidTypeName((int)measurement.LidType),
                new MeasurementContext(
                    measurement.SessionId,
                    measurement.MeasurementIndex.ToString(),
                    measurement.SessionStartTime),
                scaledValues,
                unscaledValues,
                waveforms,
                header,
                new List<KeyValuePair<string, string>>(),
                null,
                generalError,
                false,
                string.Empty,
                measurement.Duration,
                measurement.WaveFormSample);
        }

        /// <summary>
        /// Return how many digits in the value, will return 3 if the value is not set
        /// or if the value is ZERO
        /// </summary>
        /// <param name="value">the value to search for digits in</param>
        /// <returns>number of digits, or 3 if not set or zero</returns>
        private static int GetDigits(decimal? value)
        {
            if (value == null || value == 0)
                return 3;

            // Counts every digit of the decimal's text, including trailing zeros, e.g. 12.50 gives
            // 4.
            return value.ToString().Count(char.IsDigit);
        }

        /// <summary>
        /// Parse a panel layout from SDK to the main application format
        /// </summary>
        /// <param name="measurement">Panel layout from the SDK</param>
        /// <returns>The main application panel layout</returns>
        public static PanelLayout ParsePanelLayoutFromBaseUnit(Measurement measurement)
        {
            return new PanelLayout
            {
                ColumnsPerRow = 1,
                DetectorKey = measurement.LidType.ToString(),
                FontScale = 10,
                Keys = new List<string>(measurement.Items.Select(it => KeyForPanel(it.Key))),
                Name = "452"
            };
        }

        /// <summary>
        /// Map the measurement type from the SDK to the main application measurement type
        /// </summary>
        /// <param name="measurement">the SDK measurement</param>
        /// <returns>the main application measurement type</returns>
        public static MeasurementType GetMeasurementType(Measurement measurement)
        {
            switch (measurement.Type)
            {
                case R1Sdk.Models.MeasurementType.Full:
                    return Domain.Session.MeasurementType.Progressed;
                case R1Sdk.Models.MeasurementType.Completed:
                    return Domain.Session.MeasurementType.Completed;
                default:
                    // Only Full and Completed reports are accepted; any other type throws.
                    throw new ArgumentException($"{measurement.Type} is not suported");
            }
        }

        /// <summary>
        /// Create waveform data sctrucutre and fill the x samples with numbers for x-axis
        /// </summary>
        /// <param name="measurementItem">the parsed measurement item to parse from SDK</param>
        /// <returns>the new filled waveform</returns>
        private static Waveform CreateWaveform(MeasurementItem measurementItem)
        {
            if (measurementItem?.Waveform == null)
            {
                return null;
            }
            // If it is not unscaledValue, we don't return waveform at all
            if(measurementItem.UnscaledValue == null)
            {
                return null;
            }
            var xSamples = new float[measurementItem.Waveform.Length];

            for (int i = 0; i < measurementItem.Waveform.Length; i++)
            {
                // X values are sample positions counting from 1, matching the fixed rate of 1
                // passed below.
                xSamples[i] = i + 1;
            }

            var digits = GetDigits(measurementItem.ScaledValue.Value);

            return new Waveform(measurementItem.UnscaledValue.Unit,
                                KeyForPanel(measurementItem.Key),
                                KeyToMeasurementValueName(measurementItem.Key, measurementItem.Name),
                                1,
                                xSamples,
                                measurementItem.Waveform,
                                digits,
                                0f,
                                null);
        }
        #endregion Parsers
        /// <summary>
        /// Gets a calibration factor value from the list of data on an r1 measurement
        /// </summary>
        /// <param name="data">the metadata to search in</param>
        /// <param name="cfKey">the key of the calibration factor</param>
        /// <returns>the parsed value, or null if missing or not a number</returns>
        public static decimal? GetCalibrationFactorValue(IList<Metadata> data, string cfKey)
        {
            if (data == null)
            {
                return null;
            }

            var result = data.FirstOrDefault(r => r.Key == cfKey)?.Text;

            if (string.IsNullOrEmpty(result))
            {
                return null;
            }
            // Commas become points before invariant parsing, so text written with either decimal
            // separator reads back the same.
            result = result.Replace(',', '.');

            decimal? rate = null;
            if (decimal.TryParse(result,
                                 NumberStyles.Any,
                                 CultureInfo.InvariantCulture,
                                 out var parsedDecimal))
            {
                rate = parsedDecimal;
            }
            return rate;
        }
    }
}
