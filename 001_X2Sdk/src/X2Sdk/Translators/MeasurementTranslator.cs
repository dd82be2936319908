/*
 * Reads a Measurement XML element into a Measurement object graph; the writing side throws. Read
 * loads the document and hands the root to ParseMeasurement, which calls one helper per child
 * element. Items descend further into measured values, waveforms with samples and time info,
 * errors and nested metadata. Nothing is caught, so a missing required node or attribute surfaces
 * as NullReferenceException and a bad number or date as FormatException.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using X2Sdk.Models;

namespace X2Sdk.Translators
{
    public class MeasurementTranslator : XmlTranslator<Measurement>
    {
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override Measurement Read(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            var measNode = doc.SelectSingleNode("/Measurement");
            return ParseMeasurement(measNode);
        }

        public override string Write(Measurement obj)
        {
            throw new InvalidOperationException();
        }

        private Measurement ParseMeasurement(XmlNode measNode)
        {
            var id = measNode.Attributes["id"].Value;
            var date = DateTime.Parse(measNode.Attributes["dateTime"].Value, CultureInfo.InvariantCulture);
            MeasurementType type;
            // The type is matched case-insensitively. A string that names no member leaves type at
            // the enum's default value, because the TryParse result is not checked.
            Enum.TryParse(measNode.Attributes["type"].Value, true, out type);
            var sensorKey = measNode.Attributes["probeKey"].Value;
            var sensorName = measNode.Attributes["probeName"].Value;
            // Metadata and DebugMetadata may be absent, since ParseMetadata supplies an empty
            // placeholder. BaseUnitContext and Error may be absent and come back null. Items and
            // Settings must be present, or their helpers throw.
            var metadata = ParseMetadata(measNode.SelectSingleNode("Metadata"));
            var debugMetadata = ParseMetadata(measNode.SelectSingleNode("DebugMetadata"));
            var items = ParseItems(measNode.SelectSingleNode("Items"));
            var settings = ParseSettings(measNode.SelectSingleNode("Settings"));
            var baseUnitContext = ParseBaseUnitContext(measNode.SelectSingleNode("BaseUnitContext"));
            var error = ParseNamedString(measNode.SelectSingleNode("Error"));
            return new Measurement(
                id,
                date,
                type,
                sensorKey,
                sensorName,
                metadata,
                debugMetadata,
                settings,
                items,
                baseUnitContext,
                error);
        }

        /// <summary>
        /// Collects every Item child in document order. An Items element with no Item children
        /// gives an empty collection, but a missing Items element throws because SelectNodes is
        /// called on null.
        /// </summary>
        private Collection<MeasurementItem> ParseItems(XmlNode itemsNode)
        {
            var list = new Collection<MeasurementItem>();
            foreach (XmlNode itemNode in itemsNode.SelectNodes("Item"))
            {
                list.Add(ParseItem(itemNode));
            }

            return list;
        }

        private static MeasurementItem ParseItem(XmlNode itemNode)
        {
            var key = itemNode.Attributes["key"].Value;
            var name = itemNode.Attributes["name"].Value;
            // ScaledValue and UnscaledValue are both required, while Waveform, Error and Metadata
            // are optional and handled by their helpers.
            var scaledValue = ParseMeasuredValue(itemNode.SelectSingleNode("ScaledValue"));
            var unscaledValue = ParseMeasuredValue(itemNode.SelectSingleNode("UnscaledValue"));
            var waveform = ParseWaveform(itemNode.SelectSingleNode("Waveform"));
            var error = ParseNamedString(itemNode.SelectSingleNode("Error"));
            var metadata = ParseMetadata(itemNode.SelectSingleNode("Metadata"));
            return new MeasurementItem(
                key,
                name,
                scaledValue,
                unscaledValue,
                metadata,
                waveform,
                error);
        }

        private static MeasuredValue ParseMeasuredValue(XmlNode valueNode)
        {
            // The unit attribute is always needed. The Value child is optional, and without it the
            // value is built from the unit alone.
            var unit = valueNode.Attributes["unit"].Value;
            var value = valueNode.SelectSingleNode("Value");
            if (value == null)
            {
                return new MeasuredValue(unit);
            }

            // The text becomes a decimal and the digits attribute an unsigned count. For example,
            // <Value digits="2">12.34</Value> gives 12.34 with 2 digits.
            var numericValue = decimal.Parse(value.InnerText, CultureInfo.InvariantCulture);
            var digits = uint.Parse(value.Attributes["digits"].Value, CultureInfo.InvariantCulture);
            return new MeasuredValue(numericValue, digits, unit);
        }

        private static Waveform ParseWaveform(XmlNode waveformNode)
        {
            if (waveformNode == null)
            {
                return null;
            }

            // Sample rate and time origin are invariant-culture floats. Samples is required once a
            // Waveform exists, while TimeInfo may be missing and then stays null.
            var sampleRate = float.Parse(waveformNode.Attributes["sampleRate"].Value, CultureInfo.InvariantCulture);
            var timeOrigin = float.Parse(waveformNode.Attributes["timeOrigin"].Value, CultureInfo.InvariantCulture);
            var unit = waveformNode.Attributes["unit"].Value;
            var samples = ParseSamples(waveformNode.SelectSingleNode("Samples"));
            var timeInfo = ParseTimeInfo(waveformNode.SelectSingleNode("TimeInfo"));

            return new Waveform(samples, sampleRate, timeOrigin, unit, timeInfo);
        }

        private static float[] ParseSamples(XmlNode samplesNode)
        {
            // Samples arrive as base64 holding 4-byte floats. Each group is reversed in place
            // before BitConverter reads it in host order, so on a little-endian host the stored
            // order is big-endian. Leftover bytes are dropped: 10 decoded bytes give 2 samples.
            var bytes = Convert.FromBase64String(samplesNode.InnerText);
            var samples = new float[bytes.Length / 4];
            for (var i = 0; i < samples.Length; i++)
            {
                Array.Reverse(bytes, i * 4, 4);
                samples[i] = BitConverter.ToSingle(bytes, i * 4);
            }

            return samples;
        }

        private static WaveformTimeInfo ParseTimeInfo(XmlNode timeInfoNode)
        {
            if (timeInfoNode == null)
            {
                return null;
            }

            var startOffset = float.Parse(timeInfoNode.Attributes["startOffset"].Value, CultureInfo.InvariantCulture);
            var stopOffset = float.Parse(timeInfoNode.Attributes["stopOffset"].Value, CultureInfo.InvariantCulture);
            var resolution = float.Parse(timeInfoNode.Attributes["resolution"].Value, CultureInfo.InvariantCulture);
            var digits = uint.Parse(timeInfoNode.Attributes["digits"].Value, CultureInfo.InvariantCulture);
            return new WaveformTimeInfo(startOffset, stopOffset, resolution, digits);
        }

        private static NamedString ParseNamedString(XmlNode node)
        {
            if (node == null)
            {
                return null;
            }

            var name = node.Attributes["name"].Value;
            var text = node.InnerText;
            return new NamedString(name, text);
        }

        private static Metadata ParseMetadata(XmlNode metadataNode)
        {
            if (metadataNode == null)
            {
                // A missing node yields a placeholder with empty key, name and text instead of
                // null, so callers always receive a Metadata object.
                return new Metadata("", "", "");
            }

            var key = metadataNode.Attributes["key"].Value;
            var name = metadataNode.Attributes["name"].Value;
            var text = metadataNode.Attributes["text"].Value;
            var meta = new Collection<Metadata>();
            // Nested Metadata children are parsed recursively, so the tree depth follows the XML
            // depth. Each level needs key, name and text attributes.
            foreach (XmlNode child in metadataNode.SelectNodes("Metadata"))
            {
                meta.Add(ParseMetadata(child));
            }

            return new Metadata(key, name, text, meta);
        }

        private static Collection<NamedString> ParseSettings(XmlNode settingsNode)
        {
            var settings = new Collection<NamedString>();
            // Every Setting child becomes a name/text pair through ParseNamedString. A missing
            // Settings element throws because SelectNodes is called on null.
            foreach (XmlNode settingNode in settingsNode.SelectNodes("Setting"))
            {
                settings.Add(ParseNamedString(settingNode));
            }

            return settings;
        }

        private static BaseUnitContext ParseBaseUnitContext(XmlNode contextNode)
        {
            if (contextNode == null)
            {
                return null;
            }

            // Once BaseUnitContext is present, its SessionId, SessionIndex and SessionStartDate
            // children are all required. The index must fit an unsigned 32-bit integer.
            var sessionId = contextNode.SelectSingleNode("SessionId").InnerText;
            var sessionIndex =
                uint.Parse(contextNode.SelectSingleNode("SessionIndex").InnerText, CultureInfo.InvariantCulture);
            var sessionStartDate =
                DateTime.Parse(contextNode.SelectSingleNode("SessionStartDate").InnerText, CultureInfo.InvariantCulture);
            return new BaseUnitContext(sessionId, sessionIndex, sessionStartDate);
        }
    }
}
