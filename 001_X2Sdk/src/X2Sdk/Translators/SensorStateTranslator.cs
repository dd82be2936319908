/*
 * Reads a ProbeState document into a sensor state made of key, name, type and status; writing
 * throws.
 */
using System;
using System.Xml;
using X2Sdk.Models;

namespace X2Sdk.Translators
{
    public class SensorStateTranslator : XmlTranslator<SensorState>
    {
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override SensorState Read(string xml)
        {
            var doc = new XmlDocument();

            // Any failure, from malformed XML to a missing root or attribute, is rethrown as an
            // XmlException carrying the cause.
            try
            {
                doc.LoadXml(xml);
                var rootElem = doc.SelectSingleNode("/ProbeState");
                var key = rootElem.Attributes["key"].Value;
                var name = rootElem.Attributes["name"].Value;
                var type = ParseSensorType(rootElem.Attributes["type"].Value);
                // The status comes from the name of the root's first child, not from its text, so
                // the status element must come first.
                var status = ParseSensorStatus(rootElem.FirstChild.Name);
                return new SensorState(key, name, type, status);
            }
            catch (Exception e)
            {
                throw new XmlException("Exception thrown when reading sensor state.", e);
            }
        }

        public override string Write(SensorState obj)
        {
            throw new InvalidOperationException();
        }

        private static SensorType ParseSensorType(string type)
        {
            SensorType typeEnum;
            // Matching is case-insensitive. A string that names no member leaves the enum's
            // default value, because the TryParse result is ignored.
            Enum.TryParse(type, true, out typeEnum);
            return typeEnum;
        }

        private static SensorStatus ParseSensorStatus(string status)
        {
            SensorStatus statusEnum;
            Enum.TryParse(status, true, out statusEnum);
            return statusEnum;
        }
    }
}
