/*
 * Reads a session XML document of format version 0, 1 or 2 into a Session. The matching embedded
 * schema is added and the whole document is validated before anything is read, so a validation
 * error stops reading before the session receives any data. Each Session element's Measurements,
 * PanelLayouts and DetectorIcons children are then walked. Each measurement becomes an
 * R1Measurement or an X2Measurement, with ParseValue, ReadMetadata and ExtractError parsing its
 * values, metadata and errors. The version changes parsing in two places: waveform timeOrigin is
 * read only from version 2, and metadata keys are absent in version 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Properties;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;

namespace Seldanor.View.Domain.FileIO
{
    /// <summary>
    /// Holds no state; every member is static and works only on the nodes and session passed in.
    /// </summary>
    static class SessionReaders
    {
        internal static void ReadSessionVersion0Or1Or2(XmlDocument xmlDocument, Session.Session session, int version)
        {
            // A version other than 0, 1 or 2 adds no schema here.
            switch (version)
            {
                case 0:
                    xmlDocument.Schemas.Add(null, XmlReader.Create(new StringReader(Resources.Session_v0)));
                    break;
                case 1:
                    xmlDocument.Schemas.Add(null, XmlReader.Create(new StringReader(Resources.Session_v1)));
                    break;
                case 2:
                    xmlDocument.Schemas.Add(null, XmlReader.Create(new StringReader(Resources.Session_v2)));
                    break;
            }

            // ValidationEventHandler throws on the first schema error, so the exception leaves
            // Validate and nothing below runs; warnings are only logged.
            xmlDocument.Validate(ValidationEventHandler);

            // GetElementsByTagName matches Session elements at any depth below the root, not only
            // its direct children.
            foreach (XmlNode sessionNode in xmlDocument.DocumentElement.GetElementsByTagName("Session"))
            {

                foreach (XmlNode outerNode in sessionNode.ChildNodes)
                {
                    // Children are matched by exact name; a child with any other name is ignored.
                    if (outerNode.Name.Equals("Measurements"))
                    {
                        foreach (XmlNode xmlNode in outerNode.ChildNodes)
                        {
                            var id = xmlNode.Attributes["id"].InnerText;
                            // Local mode converts the stored time to local time, so the same file
                            // can give different clock times on machines in different time zones.
                            var dateTime = XmlConvert.ToDateTime(xmlNode.Attributes["dateTime"].InnerText, XmlDateTimeSerializationMode.Local);
                            // Starts as Template, so a type string that matches none of the three
                            // names also yields Template.
                            var measurementType = MeasurementType.Template;
                            string type = xmlNode.Attributes["type"].InnerText;
                            if (type.Equals("Template"))
                            {
                                measurementType = MeasurementType.Template;
                            }
                            else if (type.Equals("Progressed"))
                            {
                                measurementType = MeasurementType.Progressed;
                            }
                            else if (type.Equals("Completed"))
                            {
                                measurementType = MeasurementType.Completed;
                            }
                            var detectorKey = xmlNode.Attributes["probeKey"].InnerText;
                            var detectorName = xmlNode.Attributes["probeName"].InnerText;
                            var tagged = XmlConvert.ToBoolean(xmlNode.Attributes["tagged"].InnerText);
                            var commentNode = xmlNode["Comment"];
                            string comment = commentNode.InnerText;

                            string errValue;
                            // ExtractError returns two empty strings when there is no Error child.
                            // Only in that case, or when both parts are empty, is the name set to
                            // null; one non-empty part keeps both as strings.
                            string error = ExtractError(xmlNode, out errValue);
                            if (string.IsNullOrEmpty(error) && string.IsNullOrEmpty(errValue))
                            {
                                error = null;
                            }

                            // These defaults remain when the measurement has no BaseUnitContext
                            // child; in that case the start date becomes the current time at
                            // reading.
                            string metadataSessionIndex = string.Empty;
                            string sessionId = string.Empty;
                            DateTime sessionStartDate = DateTime.Now;
                            var scaledValues = new List<MeasurementValue>();
                            var unscaledValues = new List<MeasurementValue>();
                            var waveforms = new List<Waveform>();
                            var measurementSettings = new List<KeyValuePair<string, string>>();
                            var metaData = new Metadata();
                            var debugMetaData = new Metadata();
                            foreach (XmlNode childNode in xmlNode.ChildNodes)
                            {
                                // One item can hold ScaledValue, UnscaledValue and Waveform
                                // children together, so a single item may add to all three lists.
                                if (childNode.Name.Equals("Items"))
                                {
                                    foreach (XmlNode itemNode in childNode.ChildNodes)
                                    {
                                        foreach (XmlNode itemChildNode in itemNode.ChildNodes)
                                        {
                                            if (itemChildNode.Name.Equals("ScaledValue"))
                                            {
                                                scaledValues.Add(ParseValue(itemNode, itemChildNode, version));
                                            }
                                            else if (itemChildNode.Name.Equals("UnscaledValue"))
                                            {
                                                unscaledValues.Add(ParseValue(itemNode, itemChildNode, version));
                                            }
                                            else if (itemChildNode.Name.Equals("Waveform"))
                                            {
                                                // Samples are 4-byte floats, and the loop below
                                                // steps through the decoded bytes, so the sample
                                                // rate is turned into bytes per second.
                                                float sampleRate = XmlConvert.ToSingle(itemChildNode.Attributes["sampleRate"].InnerText);
                                                float timeOrigin = 0;
                                                // Stays null when there is no TimeInfo child; the
                                                // start offset used below is then 0.
                                                WaveformTimeInfo waveformTimeInfo = null;
                                                if (version >= 2)
                                                {
                                                    // Older versions have no timeOrigin attribute and
                                                    // keep 0.
                                                    timeOrigin = XmlConvert.ToSingle(itemChildNode.Attributes["timeOrigin"].InnerText);
                                                }
                                                var unit = itemChildNode.Attributes["unit"].InnerText;
                                                var timeInfoNode = itemChildNode["TimeInfo"];
                                                if (timeInfoNode != null)
                                                {
                                                    waveformTimeInfo = new WaveformTimeInfo(
                                                            XmlConvert.ToSingle(timeInfoNode.Attributes["startOffset"].InnerText),
                                                            XmlConvert.ToSingle(timeInfoNode.Attributes["stopOffset"].InnerText),
                                                            XmlConvert.ToSingle(timeInfoNode.Attributes["resolution"].InnerText),
                                                            XmlConvert.ToUInt32(timeInfoNode.Attributes["digits"].InnerText));
                                                }

                                                var key = itemNode.Attributes["key"].InnerText;
                                                var name = itemNode.Attributes["name"].InnerText;
                                                // The Base64 text decodes to raw bytes; each 4-byte
                                                // group is read with BitConverter.ToSingle in the
                                                // machine's byte order.
                                                var rawSamples = Convert.FromBase64String(itemChildNode["Samples"].InnerText);
                                                float[] xSamples = new float[rawSamples.Length / 4];
                                                float[] ySamples = new float[rawSamples.Length / 4];
                                                float bytesPerSecond = sampleRate * 4; // 4 bytes per sample
                                                // For a key that is not an R1 rate, x = index * 1000
                                                // / sampleRate - startOffsetMs. For an R1 rate key,
                                                // x = index / sampleRate + 1.
                                                int waveformFactor = R1MeasurementParser.IsR1Rate(key) ? 1 : 1000;
                                                float startOffsetMs = waveformTimeInfo == null ? 0 : waveformTimeInfo.StartOffset;
                                                // Adjust Preload to V3
                                                if (R1MeasurementParser.IsR1Rate(key))
                                                {
                                                    // Replaces any TimeInfo start offset for R1 rate
                                                    // keys.
                                                    startOffsetMs = -1; // match time equal zero to index 0
                                                }
                                                // convert to ms, old data is in s
                                                else if (sampleRate > 1)
                                                {
                                                    startOffsetMs = startOffsetMs * 1000;
                                                }

                                                // Multiplying by the byte offset i gives index *
                                                // waveformFactor / sampleRate. Example: a non-R1 key
                                                // at 1000 with a 0.01 offset gives factor 0.25 and
                                                // startOffsetMs 10, so i = 8 (index 2) gives x = 2 -
                                                // 10 = -8.
                                                float factor = waveformFactor / bytesPerSecond;
                                                for (int i = 0; i < rawSamples.Length; i += 4)
                                                {
                                                    int index = i / 4;
                                                    xSamples[index] = factor * i - startOffsetMs;
                                                    ySamples[index] = BitConverter.ToSingle(rawSamples, i);
                                                }
                                                // Precision comes from the same item's scaled value;
                                                // it stays 0 when that ScaledValue has no Value
                                                // child.
                                                var digits = 0;
                                                if (itemNode["ScaledValue"]["Value"] != null)
                                                {
                                                    digits = int.Parse(itemNode["ScaledValue"]["Value"].Attributes["digits"].InnerText);
                                                }
                                                waveforms.Add(new Waveform(unit, key, name, sampleRate, xSamples, ySamples, digits, timeOrigin, waveformTimeInfo));
                                            }
                                        }
                                    }
                                }
                                else if (childNode.Name.Equals("Settings"))
                                {
                                    foreach (XmlNode nodeSetting in childNode.ChildNodes)
                                    {
                                        // Each setting is stored as its name and its text; a
                                        // setting with empty text has no child node.
                                        measurementSettings.Add(new KeyValuePair<string, string>(nodeSetting.Attributes["name"].InnerText, nodeSetting.InnerText));
                                    }
                                }
                                else if (childNode.Name.Equals("BaseUnitContext"))
                                {
                                    // These three values feed MeasurementContext; sessionStartDate
                                    // is what CsvWriter compares to split the export into blocks.
                                    metadataSessionIndex = childNode["SessionIndex"].InnerText;
                                    sessionId = childNode["SessionId"].InnerText;
                                    sessionStartDate = XmlConvert.ToDateTime(childNode["SessionStartDate"].InnerText, XmlDateTimeSerializationMode.Local);
                                }
                                else if (childNode.Name.Equals("Metadata"))
                                {
                                    // Replaces the empty default; if several Metadata children
                                    // exist, the last one wins. The same applies to DebugMetadata.
                                    metaData = ReadMetadata(childNode, version);
                                }
                                else if (childNode.Name.Equals("DebugMetadata"))
                                {
                                    debugMetaData = ReadMetadata(childNode, version);
                                }
                            }

                            // An empty or non-numeric index becomes "1", so the int.Parse calls
                            // below succeed, and the same string goes into MeasurementContext.
                            if (!int.TryParse(metadataSessionIndex, out _))
                            {
                                metadataSessionIndex = "1";
                            }

                            IMeasurement measurement;
                            // Only detector keys mapped to InstrumentType.R1 build an
                            // R1Measurement; every other instrument type falls through to
                            // X2Measurement.
                            if (InstrumentTypeHandler.GetInstrumentTypeFromDetectorKey(detectorKey) == InstrumentType.R1)
                            {
                                // Length of the first waveform's time axis, or 0 when the
                                // measurement has no waveforms.
                                uint totalLength = 0;
                                var timeSample = waveforms.FirstOrDefault()?.XSamples;
                                if (timeSample != null)
                                {
                                    totalLength = (uint)timeSample.Length;
                                }

                                measurement = new R1Measurement(
                                        id,
                                        int.Parse(metadataSessionIndex),
                                        measurementType,
                                        dateTime,
                                        detectorKey,
                                        detectorName,
                                        new MeasurementContext(sessionId, metadataSessionIndex, sessionStartDate),
                                        scaledValues,
                                        unscaledValues,
                                        waveforms,
                                        metaData,
                                        measurementSettings,
                                        debugMetaData,
                                        new KeyValuePair<string, string>(error, errValue),
                                        tagged,
                                        comment,
                                        totalLength,
                                        0f);
                            }
                            else
                            {
                                measurement = new X2Measurement(
                                       id,
                                       int.Parse(metadataSessionIndex),
                                       measurementType,
                                       dateTime,
                                       detectorKey,
                                       detectorName,
                                       new MeasurementContext(sessionId, metadataSessionIndex, sessionStartDate),
                                       scaledValues,
                                       unscaledValues,
                                       waveforms,
                                       metaData,
                                       measurementSettings,
                                       debugMetaData,
                                       new KeyValuePair<string, string>(error, errValue),
                                       tagged,
                                       comment);
                            }

                            // Measurements are appended in document order, across all Session
                            // elements.
                            session.ReadMeasurements.Add(measurement);
                        }
                    }

                    if (outerNode.Name.Equals("PanelLayouts"))
                    {
                        foreach (XmlNode panelLayoutNode in outerNode.ChildNodes)
                        {
                            // Attributes map one to one onto the layout; the file's probeKey
                            // becomes DetectorKey.
                            var layout = new PanelLayout
                            {
                                ColumnsPerRow = XmlConvert.ToInt32(panelLayoutNode.Attributes["columnsPerRow"].InnerText),
                                DetectorKey = panelLayoutNode.Attributes["probeKey"].InnerText,
                                FontScale = XmlConvert.ToSingle(panelLayoutNode.Attributes["fontScale"].InnerText),
                                Name = panelLayoutNode.Attributes["name"].InnerText
                            };

                            // Child element names are not checked; each child's text is appended
                            // in order, empty text included.
                            foreach (XmlNode panelLayoutChild in panelLayoutNode.ChildNodes)
                            {
                                layout.Keys.Add(panelLayoutChild.InnerText);
                            }

                            session.PanelLayouts.Add(layout);
                        }
                    }

                    if (outerNode.Name.Equals("DetectorIcons"))
                    {
                        foreach (XmlNode childNode in outerNode.ChildNodes)
                        {
                            // The icon bytes are the Base64-decoded element text, keyed by the
                            // probeKey attribute.
                            var icon = new Detector
                            {
                                Key = childNode.Attributes["probeKey"].InnerText,
                                Icon = Convert.FromBase64String(childNode.InnerText)
                            };
                            session.AddDetectorIcon(icon);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursive: every child node becomes a nested Metadata in its Data list, so the result
        /// has the same tree shape as the XML. Version 0 files carry no key attribute, so the key
        /// is empty there.
        /// </summary>
        private static Metadata ReadMetadata(XmlNode xmlNode, int version)
        {
            var metaDataFromSession = new Metadata
            {
                Name = xmlNode.Attributes["name"].InnerText,
                Text = xmlNode.Attributes["text"].InnerText,
                Key = version == 0 ? "" : xmlNode.Attributes["key"].InnerText
            };

            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                metaDataFromSession.Data.Add(ReadMetadata(childNode, version));
            }
            return metaDataFromSession;
        }

        /// <summary>
        /// The error message replaces the validator's own message and exception, so details of the
        /// schema failure are not carried to the caller.
        /// </summary>
        private static void ValidationEventHandler(object sender, ValidationEventArgs validationEventArgs)
        {
            switch (validationEventArgs.Severity)
            {
                case XmlSeverityType.Error:

                    throw new XmlSchemaException("The file provided is in the wrong format.");

                case XmlSeverityType.Warning:

                    RsVLogger.Log(validationEventArgs.Message, validationEventArgs.Exception);
                    break;
            }
        }

        /// <summary>
        /// Builds a value from the item's key and name plus the unit of the ScaledValue or
        /// UnscaledValue child. Value and digits are both null when the child has no Value element.
        /// The decimal is parsed with the invariant culture, so "1.5" reads the same under any
        /// system locale.
        /// </summary>
        private static MeasurementValue ParseValue(XmlNode measurementItem, XmlNode item, int version)
        {
            string key = measurementItem.Attributes["key"].InnerText;
            string name = measurementItem.Attributes["name"].InnerText;
            string unit = item.Attributes["unit"].InnerText;
            decimal? value = null;
            int? digits = null;
            if (item["Value"] != null)
            {
                value = decimal.Parse(item["Value"].InnerText, CultureInfo.InvariantCulture);
                digits = int.Parse(item["Value"].Attributes["digits"].InnerText);
            }

            string errValue;
            // The error is read from the item, not from the value child, so the scaled and
            // unscaled values of one item share the same error pair. Unlike the measurement-level
            // call, an absent error stays as two empty strings, not null.
            string error = ExtractError(measurementItem, out errValue);

            var metaData = new Metadata();

            // Without a Metadata child the value gets an empty Metadata, not null.
            if (measurementItem["Metadata"] != null)
            {
                metaData = ReadMetadata(measurementItem["Metadata"], version);
            }

            return new MeasurementValue(name, key, unit, value, digits, new KeyValuePair<string, string>(error, errValue), metaData, false);
        }

        /// <summary>
        /// Returns the Error child's name attribute and sets errorValue to its text. Without an
        /// Error child, both are empty strings.
        /// </summary>
        private static string ExtractError(XmlNode measurementItem, out string errorValue)
        {
            string error = string.Empty;
            errorValue = string.Empty;
            if (measurementItem["Error"] == null)
            {
                return error;
            }

            error = measurementItem["Error"].Attributes["name"].Value;
            errorValue = measurementItem["Error"].InnerText;

            return error;
        }
    }
}
