/*
 * Serializes a keep-alive timeout as a one-element XML document holding the whole number of
 * seconds. Read is not supported and throws.
 */
using System;
using System.Xml;

namespace X2Sdk.Translators
{
    public class KeepAliveTranslator : XmlTranslator<TimeSpan>
    {
        private const string tagKeepAlive = "KeepAlive";

        public override bool CanRead => false;

        public override bool CanWrite => true;


        public override TimeSpan Read(string xml)
        {
            throw new InvalidOperationException();
        }

        public override string Write(TimeSpan timeOut)
        {
            var xmlDoc = new XmlDocument();
            var body = xmlDoc.CreateElement(tagKeepAlive);
            // Math.Round rounds halves to even, so 2.5 s gives <KeepAlive>2</KeepAlive> and 3.5 s
            // gives 4. ToString uses the current culture.
            body.InnerText = Math.Round(timeOut.TotalSeconds).ToString();
            xmlDoc.AppendChild(body);
            return xmlDoc.InnerXml;
        }
    }
}
