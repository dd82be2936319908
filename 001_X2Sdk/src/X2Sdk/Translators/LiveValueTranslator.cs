/*
 * Parses a LiveValue XML element, with probeKey and itemKey attributes and Value and Unit
 * children, into a LiveValue. Writing is not supported and throws.
 */
using System;
using System.Globalization;
using System.Xml;
using X2Sdk.Models;

namespace X2Sdk.Translators
{
    public class LiveValueTranslator : XmlTranslator<LiveValue>
    {
        public override bool CanRead => true;

        public override bool CanWrite => false;

        public override LiveValue Read(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return ParseLiveValue(doc.SelectSingleNode("/LiveValue"));
        }

        private static LiveValue ParseLiveValue(XmlNode liveNode)
        {
            // A missing attribute, Value child or Unit child causes a NullReferenceException.
            var probeKey = liveNode.Attributes["probeKey"].Value;
            var itemKey = liveNode.Attributes["itemKey"].Value;

            var valueNode = liveNode.SelectSingleNode("Value");
            var unit = liveNode.SelectSingleNode("Unit").InnerText;

            MeasuredValue value;

            // The value is parsed in the invariant culture with Float style, so "1.5e3" gives 1500
            // and "12,5" fails. An unparsable value yields a MeasuredValue that holds only the
            // unit.
            if (decimal.TryParse(valueNode.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                value = new MeasuredValue(result, null, unit);
            else
                value = new MeasuredValue(unit);

            return new LiveValue(probeKey, itemKey, value);
        }

        public override string Write(LiveValue obj)
        {
            throw new InvalidOperationException();
        }
    }
}
