using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Seldanor.View.Domain.Session
{
    /// <summary>
    /// R1Measurement data structure
    /// Extends base-class BaseMeasurement and adds r1 specific members such as the waveform sample time
    /// </summary>
    public sealed class R1Measurement : BaseMeasurement
    {
        /// <summary>
        /// Creates an instance of R1Measurement
        /// </summary>
        /// <param name="id">The unique ID in the source file/dataset</param>
        /// <param name="number">The index of the measurement</param>
        /// <param name="type">The measurement type</param>
        /// <param name="dateTime">The time of the measurement</param>
        /// <param name="detectorKey">A detector identifier</param>
        /// <param name="detectorName">A detector name</param>
        /// <param name="context">The session-specific context of the measurement, if any</param>
        /// <param name="scaledValues">Measurements values with unit prefixes</param>
        /// <param name="unscaledValues">Measurement values with no unit prefixes</param>
        /// <param name="waveforms">Waveform data, if any</param>
        /// <param name="metadata">Measurement metadata (header, excluding settings, error, waveforms, and debug)</param>
        /// <param name="settings">The user/device settings used for the measurement</param>
        /// <param name="debugMetadata">Metadata containing debug and diagnostic info</param>
        /// <param name="error">The error, if any</param>
        /// <param name="tagged">True if tagged</param>
        /// <param name="comment">The comment associated with the measurement</param>
        /// <param name="duration">The duration of the measurement in seconds.</param>
        /// <param name="waveFormSample">The sample rate of the waveform in samples/sec.</param>
        public R1Measurement(string id,
                             int number,
                             MeasurementType type,
                             DateTime dateTime,
                             string detectorKey,
                             string detectorName,
                             MeasurementContext context,
                             List<MeasurementValue> scaledValues,
                             List<MeasurementValue> unscaledValues,
                             List<Waveform> waveforms,
                             Metadata metadata,
                             List<KeyValuePair<string, string>> settings,
                             Metadata debugMetadata,
                             KeyValuePair<string, string> error,
                             bool tagged,
                             string comment,
                             uint duration,
                             float waveFormSample) : base(id,
                                                          number,
                                                          type,
                                                          dateTime,
                                                          detectorKey,
                                                          detectorName,
                                                          error.Key,
                                                          error.Value,
                                                          GetDisplayError(error.Key, error.Value, scaledValues),
                                                          scaledValues,
                                                          unscaledValues,
                                                          waveforms,
                                                          metadata,
                                                          debugMetadata,
                                                          settings,
                                                          context,
                                                          tagged,
                                                          comment)
        {
            Duration = duration;
            WaveFormSample = waveFormSample;
        }

        /// <summary>
        /// The duration of the measurement in seconds.
        /// </summary>
        public uint Duration { get; }
        /// <summary>
        /// The sample rate of the waveform in samples/sec.
        /// </summary>
        public float WaveFormSample { get; }

        /// <summary>
        /// Returns a message corresponding to a general error and all channel over range errors
        /// </summary>
        /// <param name="errorName">The General error name</param>
        /// <param name="errorValue">The General error message</param>
        /// <param name="scaledValues">The collection of scaled values</param>
        /// <returns>A string containing a message corresponding to all errors</returns>
        internal static string GetDisplayError(string errorName, string errorValue, List<MeasurementValue> scaledValues)
        {
            var errorInfo = new List<string>();

            // Name and message are joined with ": " and either one is left out when empty.
            if (!string.IsNullOrEmpty(errorName))
            {
                errorInfo.Add(errorName);
            }
            if (!string.IsNullOrEmpty(errorValue))
            {
                errorInfo.Add(errorValue);
            }
            // A null seed gives an empty builder, so the first channel line is not preceded by a
            // blank line.
            var displayedError = new StringBuilder(errorInfo.Any() ? string.Join(": ", errorInfo) : null);

            foreach (var item in scaledValues)
            {
                // Every scaled value with error text adds one line as "label: text" after the
                // general error.
                if (!string.IsNullOrEmpty(item.Error.Value))
                {
                    if (displayedError.Length != 0)
                        displayedError.AppendLine();

                    displayedError.Append(item.Label);
                    displayedError.Append(": ");
                    displayedError.Append(item.Error.Value);
                }
            }

            return displayedError.ToString();
        }
    }
}
