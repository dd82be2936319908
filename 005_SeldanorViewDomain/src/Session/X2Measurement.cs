/*
 * Defines a measurement kind with no state or behaviour of its own. The constructor hands
 * everything to BaseMeasurement, splitting the error pair into its key and value. It also works
 * out the display error through R1Measurement.GetDisplayError, so this kind derives that text by
 * the same route as R1 measurements.
 */
using System;
using System.Collections.Generic;

namespace Seldanor.View.Domain.Session
{
    /// <summary>
    /// A measurement of an X2 base unit sensor.
    /// </summary>
    public sealed class X2Measurement : BaseMeasurement
    {
        /// <summary>
        /// The argument order here differs from the base constructor's. Context moves to just
        /// before tagged, and settings and debugMetadata swap places, so any new parameter must be
        /// placed in the base call by position. A default KeyValuePair for error passes null as
        /// both the key and the value.
        /// </summary>
        public X2Measurement(string id,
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
                             string comment) : base(id,
                                                    number,
                                                    type,
                                                    dateTime,
                                                    detectorKey,
                                                    detectorName,
                                                    error.Key,
                                                    error.Value,
                                                    R1Measurement.GetDisplayError(error.Key, error.Value, scaledValues),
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
        }
    }
}
