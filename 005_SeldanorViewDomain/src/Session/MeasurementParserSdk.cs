/*
 * Converts SDK measurement data into the application's X2Measurement, and converts SDK panel
 * layouts into PanelLayout. ParseMeasurementFromBaseUnit walks the measurement items and builds a
 * scaled and an unscaled MeasurementValue for each one, plus a Waveform when the item carries
 * samples. It also copies the two metadata trees recursively, pulling "Notes" nodes out as comment
 * text, and flattens the settings into name/text pairs. When the measurement has no base unit
 * context, the session fields fall back to index 0, a new GUID and the local current time. Every
 * method is static and works only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldanor.View.Utils;
using X2Sdk.Models;
using Strings = Seldanor.View.Language.Strings;

namespace Seldanor.View.Domain.Session
{
    /// <summary>
    /// Construct a measurement object for the main application from
    /// a measurement object that comes from the SDK
    /// </summary>
    internal static class MeasurementParserSdk
    {
        /// <summary>
        /// Parse a measurement report from the SDK into the Measurement Structure for the main application
        /// </summary>
        /// <param name="measurement">The SDK data structure</param>
        /// <returns>The higher-level data structure</returns>
        public static X2Measurement ParseMeasurementFromBaseUnit(X2Sdk.Models.Measurement measurement)
        {
            string comment;
            // With no SDK error, the pair stays default, so both its Key and Value are null.
            var error = measurement.Error == null
                ? default(KeyValuePair<string, string>)
                : new KeyValuePair<string, string>(measurement.Error.Name, measurement.Error.Text);

            // Both calls write the same out variable. The second call overwrites the first, so the
            // comment passed on holds only notes found in measurement.Metadata.
            var debugMetaData = ConstructMetadataAndExtractComment(measurement.DebugMetadata, out comment);
            var metaData = ConstructMetadataAndExtractComment(measurement.Metadata, out comment);
            var settings = ConvertNamedString(measurement.Settings);
            var scaledValues = new List<MeasurementValue>();
            var unscaledValues = new List<MeasurementValue>();
            var waveforms = new List<Waveform>();
            // Each item adds exactly one scaled and one unscaled entry, even when a value is
            // absent. This keeps both lists the same length and in item order.
            foreach (MeasurementItem item in measurement.Items)
            {
                // With no item error, the name and text become empty strings rather than null. The
                // same pair is given to both the scaled and the unscaled entry.
                var scaledValueError = item.Error == null ? string.Empty : item.Error.Name;
                var scaledValueErrorText = item.Error == null ? string.Empty : item.Error.Text;

                decimal? scaledValue = null;
                int? scaledValueDigits = null;

                decimal? unscaledValue = null;
                int? unscaledValueDigits = null;

                // The value and its digit count are copied only when the SDK value is present.
                // Otherwise both stay null, so the entry records a missing value rather than zero.
                if (item.ScaledValue.Value != null)
                {
                    scaledValue = item.ScaledValue.Value;
                    scaledValueDigits = (int?)item.ScaledValue.Digits;
                }
                if (item.UnscaledValue.Value != null)
                {
                    unscaledValue = item.UnscaledValue.Value;
                    unscaledValueDigits = (int?)item.UnscaledValue.Digits;
                }
                var scaled = new MeasurementValue(
                    item.Name,
                    item.Key,
                    item.ScaledValue.Unit,
                    scaledValue,
                    scaledValueDigits,
                    new KeyValuePair<string, string>(scaledValueError, scaledValueErrorText),
                    null,
                    false);

                var unscaled = new MeasurementValue(
                    item.Name,
                    item.Key,
                    item.UnscaledValue.Unit,
                    unscaledValue,
                    unscaledValueDigits,
                    new KeyValuePair<string, string>(scaledValueError, scaledValueErrorText),
                    null,
                    false);

                scaledValues.Add(scaled);
                unscaledValues.Add(unscaled);

                // A waveform is built only when it has samples, because CreateWaveform reads
                // Samples.Length and indexes the samples.
                if (item.Waveform != null && item.Waveform.Samples != null)
                {
                    waveforms.Add(CreateWaveform(item));
                }
            }
            // Any SDK type outside the three cases below keeps this Template default.
            var type = MeasurementType.Template;
            switch (measurement.Type)
            {
                case X2Sdk.Models.MeasurementType.Template:
                    type = MeasurementType.Template;
                    break;
                case X2Sdk.Models.MeasurementType.Progressed:
                    type = MeasurementType.Progressed;
                    break;
                case X2Sdk.Models.MeasurementType.Completed:
                    type = MeasurementType.Completed;
                    break;
            }
            // Without base unit context, the session number is 0 and each call gets a fresh GUID
            // as session id. The session start becomes the local time of parsing.
            var sessionNumber = measurement.HasBaseUnitContext ? (int)measurement.BaseUnitContext.SessionIndex : 0;
            var sessionId = measurement.HasBaseUnitContext ? measurement.BaseUnitContext.SessionId : Guid.NewGuid().ToString();
            var sessionStartData = measurement.HasBaseUnitContext
                                    ? measurement.BaseUnitContext.SessionStartDate
                                    : DateTime.Now;

            // sessionNumber is used twice: as the measurement number, and as a string for the
            // context's measurement id. The tagged flag is always false here.
            return new X2Measurement(
                measurement.Id,
                sessionNumber,
                type,
                measurement.DateTime,
                measurement.SensorKey,
                measurement.SensorName,
                new MeasurementContext(
                    sessionId,
                    sessionNumber.ToString(),
                    sessionStartData),
                scaledValues,
                unscaledValues,
                waveforms,
                metaData,
                settings,
                debugMetaData,
                error,
                false,
                comment
            );
        }

        /// <summary>
        /// Parse a panel layout from SDK to the main application format
        /// </summary>
        /// <param name="panelLayout">the panel layout to parse</param>
        /// <returns>The new parsed panel layout</returns>
        public static PanelLayout ParsePanelLayoutFromBaseUnit(X2Sdk.Models.PanelLayout panelLayout)
        {
            // Keys is copied into a new list, so edits to the layout's keys do not change the SDK
            // object's key collection.
            return new PanelLayout
            {
                ColumnsPerRow = (int)panelLayout.ColumnsPerRow,
                DetectorKey = panelLayout.SensorKey,
                FontScale = panelLayout.FontScale,
                Keys = new List<string>(panelLayout.Keys),
                Name = panelLayout.Name
            };
        }

        /// <summary>
        /// Recursively construct metadata and extracts measurement comment
        /// </summary>
        /// <param name="metadata">The metadata recieved from the device.</param>
        /// <param name="comment">The string containing the comment</param>
        /// <returns>The new parsed metadata</returns>
        private static Metadata ConstructMetadataAndExtractComment(X2Sdk.Models.Metadata metadata, out string comment)
        {
            // Starts empty, so a subtree without any Notes node reports an empty comment.
            comment = string.Empty;
            // A node keyed "Notes" becomes comment text and returns null, so callers leave it out
            // of the tree and its children are never visited. If the root itself is a Notes node,
            // the whole result is null.
            if (metadata.Key == "Notes")
            {
                comment = metadata.Text;
                return null;
            }
            var data = new Metadata
            {
                Name = metadata.Name,
                Text = metadata.Text,
                Key = metadata.Key
            };
            if (metadata.HasChildren)
            {
                foreach (var childMetadata in metadata.Children)
                {
                    string commentChild;
                    // Recursion depth follows the depth of the SDK metadata tree.
                    var child = ConstructMetadataAndExtractComment(childMetadata, out commentChild);
                    if (!string.IsNullOrEmpty(commentChild))
                    {
                        // Notes from several children are joined using Environment.NewLine as the
                        // separator, in child order.
                        comment = comment.ConcatStringsWithSeparator(commentChild, Environment.NewLine);
                    }
                    // Children that were Notes nodes come back null and are skipped here.
                    if (child != null)
                    {
                        data.Data.Add(child);
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Parse settings dictionary from generic list of named strings
        /// </summary>
        /// <param name="namedStrings">the generic list of named strings</param>
        /// <returns>the parsed settings list</returns>
        private static List<KeyValuePair<string, string>> ConvertNamedString(IEnumerable<X2Sdk.Models.NamedString> namedStrings)
        {
            var result = new List<KeyValuePair<string, string>>();

            foreach (var settings in namedStrings)
            {
                // A null setting text becomes an empty string. Names are kept as they are,
                // including duplicates, in input order.
                result.Add(new KeyValuePair<string, string>(settings.Name, settings.Text ?? string.Empty));
            }

            return result;
        }

        /// <summary>
        /// Create waveform data sctrucutre and fill the x samples with numbers for x-axis
        /// </summary>
        /// <param name="measurementItem">the parsed measurement item to parse from SDK</param>
        /// <returns>the new filled waveform</returns>
        private static Waveform CreateWaveform(MeasurementItem measurementItem)
        {
            // One x value is produced for each sample, so the x and y arrays line up index by
            // index.
            var xSamples = new float[measurementItem.Waveform.Samples.Length];

            // The start offset is multiplied by 1000 to match the x scale used below. A missing
            // waveform or TimeInfo counts as offset 0.
            float offset = (measurementItem.Waveform?.TimeInfo?.StartOffset ?? 0) * 1000;
            for (int i = 0; i < measurementItem.Waveform.Samples.Length; i++)
            {
                // Example: with SampleRate 500 and StartOffset 0.01, the offset is 10, so samples
                // 0, 1 and 2 get x values -10, -8 and -6.
                xSamples[i] = ((1000 * i) / measurementItem.Waveform.SampleRate) - offset;
            }

            // Digits come from the scaled value and default to 4 when either the value or its
            // digit count is missing.
            int digits = measurementItem.ScaledValue.Value != null
                            ? (int)(measurementItem.ScaledValue.Digits ?? 4)
                            : 4;
            // TimeInfo is copied field by field into a WaveformTimeInfo, and a null TimeInfo stays
            // null.
            WaveformTimeInfo timeInfo = measurementItem.Waveform.TimeInfo == null
                                            ? null
                                            : new WaveformTimeInfo(
                                                measurementItem.Waveform.TimeInfo.StartOffset,
                                                measurementItem.Waveform.TimeInfo.StopOffset,
                                                measurementItem.Waveform.TimeInfo.Resolution,
                                                measurementItem.Waveform.TimeInfo.Digits);

            // The waveform's key and name come from the measurement item, and its unit comes from
            // the SDK waveform.
            return new Waveform(
                                measurementItem.Waveform.Unit,
                                measurementItem.Key,
                                measurementItem.Name,
                                measurementItem.Waveform.SampleRate,
                                xSamples,
                                measurementItem.Waveform.Samples,
                                digits,
                                measurementItem.Waveform.TimeOrigin,
                                timeInfo);
        }
    }
}
