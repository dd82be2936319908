/*
 * Parses a reply rooted at a Session element into a MeasurementSession. Writing is refused with
 * InvalidOperationException.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using X2Sdk.Models;

namespace X2Sdk.Translators
{
    public class MeasurementSessionTranslator : XmlTranslator<MeasurementSession>
    {
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override MeasurementSession Read(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            // No try/catch wraps this parse. A missing root or missing attribute surfaces as
            // NullReferenceException, and a malformed date as FormatException, directly to the
            // caller.
            var session = doc.SelectSingleNode("/Session");
            var id = session.Attributes["id"].Value;
            var sensorkey = session.Attributes["probeKey"].Value;
            var sensorname = session.Attributes["probeName"].Value;
            var startdate = DateTime.Parse(session.Attributes["startDate"].Value, CultureInfo.InvariantCulture);
            var stopdate = DateTime.Parse(session.Attributes["stopDate"].Value, CultureInfo.InvariantCulture);

            // Each Measurement child adds its text as an id, in document order. A session with no
            // Measurement children yields an empty collection, not null.
            var measIds = new Collection<string>();
            foreach (XmlNode measNode in session.SelectNodes("Measurement"))
            {
                measIds.Add(measNode.InnerText);
            }

            return new MeasurementSession(id, sensorkey, sensorname, startdate, stopdate, measIds);
        }

        public override string Write(MeasurementSession obj)
        {
            throw new InvalidOperationException();
        }
    }
}
