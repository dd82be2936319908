/*
 * Saves a session as an X2View XML file protected by an MD5 of its content. Each measurement is
 * first brought to its instrument's latest format, and the session body is built as an XML
 * fragment string. That fragment is wrapped in an X2View root with a version and an empty md5
 * attribute and written to a temporary file. The file is read back through SessionReader's loader,
 * the hash of the root's inner XML fills the md5 attribute, and the document is saved under the
 * real name, so the stored hash matches what ReadSession recomputes. The body holds measurements,
 * then panel layouts, then detector icons.
 */
using System;
using System.IO;
using System.Xml;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.InstrumentCommunication.R1;
using Seldanor.View.Domain.Utilities;

namespace Seldanor.View.Domain.FileIO
{
    /// <summary>
    /// Represents a class for writing sessions to streams.
    /// </summary>
    public class SessionWriter
    {
        /// <summary>
        /// Writes the specified session to a file.
        /// </summary>
        /// <param name="filename">Name of the file.</param>
        /// <param name="session">The session.</param>
        /// <param name="version">The version to save using.</param>
        public static void WriteSession(string filename, Session.Session session, int version)
        {
            //create temporary file name
            var tmpFileName = filename + ".tmp";

            // delete temporary file
            DeleteFileAndIgnoreException(tmpFileName);

            // create temporary file with data without md5
            using (var writer = XmlWriter.Create(tmpFileName))
            {
                // The body is built before the root element is opened, and building it also
                // converts the session's measurements in place.
                var data = WriteSessionElement(session);

                writer.WriteStartElement("X2View");

                writer.WriteStartAttribute("version");
                writer.WriteValue(version);
                writer.WriteEndAttribute();

                // The md5 attribute is written empty so that it exists for the later step that
                // fills it in; the reader rejects files without it.
                writer.WriteStartAttribute("md5");
                writer.WriteValue("");
                writer.WriteEndAttribute();

                // Add already formatted xml string to writer through a raw write.
                writer.WriteRaw(data);

                writer.WriteEndElement();
            }

            // open temporary file
            using (var tmpFile = new FileStream(tmpFileName, FileMode.Open))
            {
                // Reading the temporary file back through the same loader means the hashed
                // InnerXml is exactly the form ReadSession will see, not the raw string written
                // above.
                var doc = SessionReader.ReadSessionFileToXmlDoc(tmpFile);
                var md5 = Md5Utilities.ComputeMd5(doc.DocumentElement.InnerXml);
                doc.DocumentElement.Attributes["md5"].Value = md5;
                // The final document is saved straight to filename, and only after the temporary
                // file has been written and parsed.
                doc.Save(filename);
            }

            // delete temporary file
            DeleteFileAndIgnoreException(tmpFileName);
        }

        /// <summary>
        /// Only IOException is swallowed. File.Delete does not throw for a missing file, while
        /// other failures such as UnauthorizedAccessException still propagate.
        /// </summary>
        private static void DeleteFileAndIgnoreException(string tmpFileName)
        {
            try
            {
                File.Delete(tmpFileName);
            }
            catch (IOException)
            {
                //Ignore
            }
        }


        private static void WriteAttribute(XmlWriter writer, string attributeName, string attributeValue)
        {
            writer.WriteStartAttribute(attributeName);
            writer.WriteValue(attributeValue);
            writer.WriteEndAttribute();
        }

        /// <summary>
        /// Returns the Session element as a string. Fragment conformance lets the writer produce a
        /// piece without an XML declaration, so it can be inserted raw inside the X2View root.
        /// </summary>
        private static string WriteSessionElement(Session.Session session)
        {
            // Conversion runs first and changes the caller's session, so the saved data and the
            // in-memory session both end up in the latest format.
            ConvertToLatestInstrumentFormat(session);

            var settings = new XmlWriterSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
            };

            using (var sw = new StringWriter())
            {
            using (var writer = XmlWriter.Create(sw, settings))
            {
                writer.WriteStartElement("Session");
                    writer.WriteStartElement("Measurements");

                        foreach (var measurement in session.Measurements)
                        {
                            // Measurements of type Progressed are not saved at all.
                            if (measurement.Type == MeasurementType.Progressed)
                            {
                                continue;
                            }
                            
                            writer.WriteStartElement("Measurement");
                            WriteAttribute(writer, "id", measurement.Id);
                            // The time is converted to local time and written with its offset.
                            WriteAttribute(writer, "dateTime", XmlConvert.ToString(measurement.DateTime, XmlDateTimeSerializationMode.Local));
                            WriteAttribute(writer, "type", measurement.Type.ToString());
                            WriteAttribute(writer, "probeKey", measurement.DetectorKey);
                            WriteAttribute(writer, "probeName", measurement.DetectorName);
                            WriteAttribute(writer, "tagged", XmlConvert.ToString(measurement.Tagged));

                            writer.WriteStartElement("Items");
                            {
                                // Scaled and unscaled values are paired by index, so
                                // UnscaledValues must hold at least as many entries as
                                // ScaledValues; a shorter list throws ArgumentOutOfRangeException.
                                for (var i = 0; i < measurement.ScaledValues.Count; ++i)
                                {
                                    writer.WriteStartElement("Item");
                                    WriteAttribute(writer, "key", measurement.ScaledValues[i].Key);
                                    WriteAttribute(writer, "name", measurement.ScaledValues[i].Label);

                                    {
                                        writer.WriteStartElement("ScaledValue");

                                        WriteAttribute(writer, "unit", measurement.ScaledValues[i].Unit);

                                        // A null value leaves the ScaledValue element with only
                                        // its unit attribute and no Value child. The unscaled
                                        // value below follows the same rule.
                                        if (measurement.ScaledValues[i].Value != null)
                                        {
                                            writer.WriteStartElement("Value");

                                            WriteAttribute(writer, "digits", measurement.ScaledValues[i].Digits.ToString());
                                            writer.WriteValue(measurement.ScaledValues[i].Value);

                                            writer.WriteEndElement();
                                        }

                                        

                                        writer.WriteEndElement();
                                    }

                                    writer.WriteStartElement("UnscaledValue");

                                    WriteAttribute(writer, "unit", measurement.UnscaledValues[i].Unit);

                                    if (measurement.UnscaledValues[i].Value != null)
                                    {
                                        writer.WriteStartElement("Value");

                                        WriteAttribute(writer, "digits", measurement.UnscaledValues[i].Digits.ToString());
                                        writer.WriteValue(measurement.UnscaledValues[i].Value);

                                        writer.WriteEndElement();
                                    }

                                    
                                    writer.WriteEndElement();

                                    // Find corresponding waveform (if any)
                                    Waveform correspondingWaveform = null;
                                    // Every waveform is checked, and the last one whose key equals
                                    // the item key is kept, so with duplicate keys the later
                                    // waveform is written.
                                    foreach (var waveform in measurement.Waveforms)
                                    {
                                        if (waveform.Key.Equals(measurement.ScaledValues[i].Key))
                                        {
                                            correspondingWaveform = waveform;
                                        }
                                    }

                                    // Are we dealing with waveform data?
                                    if (correspondingWaveform != null)
                                    {
                                        // Output waveform info (note it's placed outside the Scaled value tag)
                                        writer.WriteStartElement("Waveform");

                                        WriteAttribute(writer, "sampleRate", XmlConvert.ToString(correspondingWaveform.SampleRate));
                                        WriteAttribute(writer, "timeOrigin", XmlConvert.ToString(correspondingWaveform.TimeOrigin));
                                        WriteAttribute(writer, "unit", correspondingWaveform.Unit);

                                        // Write TimeInfo - waveform and detector have to support waveforms for this to be valid
                                        if (correspondingWaveform.TimeInfo != null)
                                        {
                                            writer.WriteStartElement("TimeInfo");

                                            WriteAttribute(writer, "startOffset", XmlConvert.ToString(correspondingWaveform.TimeInfo.StartOffset));
                                            WriteAttribute(writer, "stopOffset", XmlConvert.ToString(correspondingWaveform.TimeInfo.StopOffset));
                                            WriteAttribute(writer, "resolution", XmlConvert.ToString(correspondingWaveform.TimeInfo.Resolution));
                                            WriteAttribute(writer, "digits", XmlConvert.ToString(correspondingWaveform.TimeInfo.Digits));

                                            writer.WriteEndElement();
                                        }

                                        writer.WriteStartElement("Samples");

                                        // Each float takes four bytes, in the machine's byte order
                                        // as BitConverter gives them, packed end to end before
                                        // Base64 encoding. Example: 3 samples give 12 bytes, which
                                        // encode to 16 Base64 characters. SampleCount must not
                                        // exceed the length of YSamples.
                                        var samples = new byte[correspondingWaveform.SampleCount * sizeof(float)];

                                        for (var j = 0; j < correspondingWaveform.SampleCount; j++)
                                        {
                                            var sample = BitConverter.GetBytes(correspondingWaveform.YSamples[j]);

                                            for (var k = 0; k < 4; k++)
                                            {
                                                // Sample j fills bytes j*4 to j*4+3; sample 2, for
                                                // instance, fills bytes 8 to 11.
                                                samples[j * 4 + k] = sample[k];
                                            }
                                        }

                                        writer.WriteValue(Convert.ToBase64String(samples));
                                        writer.WriteEndElement();

                                        writer.WriteEndElement();
                                    }

                                    // An item error is written only when its key is non-empty,
                                    // after any waveform and before the item's metadata.
                                    if (!string.IsNullOrEmpty(measurement.ScaledValues[i].Error.Key))
                                    {
                                        writer.WriteStartElement("Error");
                                        WriteAttribute(writer, "name", measurement.ScaledValues[i].Error.Key);
                                        writer.WriteValue(measurement.ScaledValues[i].Error.Value);
                                        writer.WriteEndElement();
                                    }

                                    if (measurement.ScaledValues[i].Metadata != null)
                                        WriteMetadata(measurement.ScaledValues[i].Metadata, writer);

                                    writer.WriteEndElement();
                                }
                            }

                            writer.WriteEndElement();

                            writer.WriteStartElement("Settings");

                            // Settings are written as name and text pairs in the order the
                            // collection yields them.
                            foreach (var setting in measurement.Settings)
                            {
                                writer.WriteStartElement("Setting");
                                WriteAttribute(writer, "name", setting.Key);
                                writer.WriteValue(setting.Value);
                                writer.WriteEndElement();
                            }

                            writer.WriteEndElement();

                            // Debug metadata is optional, but measurement.Metadata below is
                            // written without a null check, so it must be set.
                            if (measurement.DebugMetadata != null)
                                WriteDebugMetadata(measurement.DebugMetadata, writer);

                            WriteMetadata(measurement.Metadata, writer);


                            // The base unit context is written for every measurement, so
                            // MeasurementContext must be non-null.
                            writer.WriteStartElement("BaseUnitContext");
                            writer.WriteStartElement("SessionId");
                            writer.WriteValue(measurement.MeasurementContext.SessionId);
                            writer.WriteEndElement();
                            writer.WriteStartElement("SessionIndex");
                            writer.WriteValue(measurement.MeasurementContext.SessionIndex);
                            writer.WriteEndElement();
                            writer.WriteStartElement("SessionStartDate");
                            writer.WriteValue(measurement.MeasurementContext.SessionStartDate);
                            writer.WriteEndElement();
                            writer.WriteEndElement();

                            // Whether a measurement-level error is written depends on
                            // DisplayError, but the stored values are ErrorName and ErrorValue. A
                            // null name is written as an empty attribute.
                            if (!string.IsNullOrEmpty(measurement.DisplayError))
                            {
                                writer.WriteStartElement("Error");
                                WriteAttribute(writer, "name", measurement.ErrorName ?? "");
                                writer.WriteValue(measurement.ErrorValue);
                                writer.WriteEndElement();
                            }

                            // The Comment element is always written, even when the comment is
                            // empty.
                            writer.WriteStartElement("Comment");
                                writer.WriteValue(measurement.Comment);
                            writer.WriteEndElement();

                            writer.WriteEndElement();
                        }

                    writer.WriteEndElement();
                    
                    writer.WriteStartElement("PanelLayouts");

                        foreach (var panelLayout in session.PanelLayouts)
                        {
                            // Each layout keeps its detector key, name, column count and font
                            // scale as attributes, and its keys as Key children in list order.
                            writer.WriteStartElement("Layout");
                            WriteAttribute(writer, "probeKey", panelLayout.DetectorKey);
                            WriteAttribute(writer, "name", panelLayout.Name);
                            WriteAttribute(writer, "columnsPerRow", XmlConvert.ToString(panelLayout.ColumnsPerRow));
                            WriteAttribute(writer, "fontScale", XmlConvert.ToString(panelLayout.FontScale));

                            foreach (var key in panelLayout.Keys)
                            {
                                writer.WriteStartElement("Key");
                                writer.WriteValue(key);
                                writer.WriteEndElement();
                            }

                            writer.WriteEndElement();
                        }


                    writer.WriteEndElement();

                    writer.WriteStartElement("DetectorIcons");

                        foreach (var detectorIcon in session.DetectorIcons)
                        {
                            writer.WriteStartElement("Icon");
                            WriteAttribute(writer, "probeKey", detectorIcon.Key);
                            // Icon bytes are stored as Base64 text, tagged with the detector key.
                            writer.WriteValue(Convert.ToBase64String(detectorIcon.Value.Icon));
                            writer.WriteEndElement();
                        }

                    writer.WriteEndElement();

                writer.WriteEndElement();
            }

                return sw.ToString();
            }
        }

        /// <summary>
        /// Looks up each measurement's instrument type from its detector key and lets the X2 or R1
        /// controller update it; measurements of any other type are left as they are.
        /// </summary>
        private static void ConvertToLatestInstrumentFormat(Session.Session session)
        {
            foreach (var measurement in session.Measurements)
            {
                var instrumentType = InstrumentTypeHandler.GetInstrumentTypeFromDetectorKey(measurement.DetectorKey);
                switch (instrumentType)
                {
                    case InstrumentType.X2:
                        X2Controller.UpdateMeasurementToLatestFormat(measurement);
                        break;
                    case InstrumentType.R1:
                        R1Controller.UpdateMeasurementToLatestFormat(measurement);
                        break;
                }
            }
        }

        /// <summary>
        /// Same shape as WriteMetadata but under a DebugMetadata element; its children are written
        /// as ordinary Metadata elements.
        /// </summary>
        private static void WriteDebugMetadata(Metadata metadata, XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("DebugMetadata");
            WriteAttribute(xmlWriter, "name", metadata.Name);
            WriteAttribute(xmlWriter, "text", metadata.Text);
            WriteAttribute(xmlWriter, "key", metadata.Key);

            foreach (var meta in metadata.Data)
                WriteMetadata(meta, xmlWriter);

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Recurses through Data, so nested metadata becomes Metadata elements nested to any depth.
        /// </summary>
        private static void WriteMetadata(Metadata metadata, XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("Metadata");
            WriteAttribute(xmlWriter, "name", metadata.Name);
            WriteAttribute(xmlWriter, "text", metadata.Text);
            WriteAttribute(xmlWriter, "key", metadata.Key);

            foreach (var meta in metadata.Data)
                WriteMetadata(meta, xmlWriter);

            xmlWriter.WriteEndElement();
        }
    }
}
