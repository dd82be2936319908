using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml;
using X2Sdk.Models;

namespace X2Sdk.Translators
{
    /// <summary>
    /// Reads a flat list of session ids with their dates; this translator never writes.
    /// </summary>
    public class SessionListTranslator : XmlTranslator<SessionList>
    {
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override SessionList Read(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            var sessions = new Collection<KeyValuePair<string, DateTime>>();
            foreach (XmlNode session in doc.SelectNodes("/Sessions/Session"))
            {
                var id = session.Attributes["id"].Value;
                // Like the other date fields in this kit, this one parses with the invariant
                // culture, so the same reply reads the same regardless of regional settings.
                var date = DateTime.Parse(session.Attributes["date"].Value, CultureInfo.InvariantCulture);
                sessions.Add(new KeyValuePair<string, DateTime>(id, date));
            }

            return new SessionList(sessions);
        }

        public override string Write(SessionList obj)
        {
            // Callers are expected to check CanWrite first; this always throws.
            throw new InvalidOperationException("Writing is not supported.");
        }
    }
}
