/*
 * Reads a PanelLayout document into a probe key, a name, a column count, a font scale and a list
 * of element texts; writing throws.
 */
using System.Collections.ObjectModel;
using System.Xml;
using X2Sdk.Models;

namespace X2Sdk.Translators
{
    public class PanelLayoutTranslator : XmlTranslator<PanelLayout>
    {
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override PanelLayout Read(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);

            var rootElem = doc.SelectSingleNode("/PanelLayout");
            // The root check sits outside the try, so this XmlException reaches the caller
            // unwrapped, as does a LoadXml failure.
            if (rootElem == null)
            {
                throw new XmlException("Could not find PanelLayout root node.");
            }

            // Only a NullReferenceException from a missing attribute is wrapped here. A
            // FormatException from the number parses passes through unchanged.
            try
            {
                var sensorKey = rootElem.Attributes["probeKey"].Value;
                var name = rootElem.Attributes["name"].Value;
                var columnsPerRow = uint.Parse(rootElem.Attributes["columnsPerRow"].Value);
                // The scale goes through the invariant-culture double parse and is narrowed to
                // float, so "1.25" becomes 1.25f.
                var fontScale = (float)StringToDouble(rootElem.Attributes["fontScale"].Value);

                var elements = new Collection<string>();

                // Every child node's text is taken in document order, whatever the element is
                // named.
                foreach (XmlNode elem in rootElem.ChildNodes)
                {
                    elements.Add(elem.InnerText);
                }

                return new PanelLayout(sensorKey, name, columnsPerRow, fontScale, elements);
            }
            catch (System.NullReferenceException e)
            {
                throw new System.Xml.XmlException("Exception when parsing panel layout.", e);
            }
        }

        public override string Write(PanelLayout obj)
        {
            throw new System.InvalidOperationException();
        }
    }
}
