/*
 * Base for XML-mapped classes that turns instances into XML text and back, validating against XSD
 * schema strings that the derived class supplies. Serialize writes the instance with the derived
 * class's serializer, reads the result back through a validating reader and copies it into a
 * string. Deserialize feeds its input through the same kind of validating reader into the given
 * serializer.
 */
namespace Seldanor.View.Domain.Utilities
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    public abstract class XsdBase
    {
        protected abstract string[] Schemas { get; }

        protected abstract XmlSerializer Serializer { get; }

        /// <summary>
        /// Each string holds schema text, not a file path. A null target namespace lets the
        /// namespace be taken from the schema itself.
        /// </summary>
        protected static XmlReaderSettings GetXmlValidationSettings(params string[] schemas)
        {
            var settings = new XmlReaderSettings();

            foreach (string schema in schemas)
            {
                using (var sr = XmlReader.Create(new StringReader(schema)))
                {
                    settings.Schemas.Add(null, sr);
                }
            }

            settings.ValidationType = ValidationType.Schema;
            return settings;
        }

        protected static object Deserialize(string xmlData, XmlSerializer serializer, string[] schemas)
        {
            using (var sr = new StringReader(xmlData))
            {
                // The current directory serves as the base URI, so relative references in the
                // input resolve against it.
                using (var xmlReader = XmlReader.Create(sr, null, new Uri(Environment.CurrentDirectory).ToString()))
                {
                    var xrSettings = GetXmlValidationSettings(schemas);
                    return serializer.Deserialize(XmlReader.Create(xmlReader, xrSettings));
                }
            }
        }

        public virtual string Serialize()
        {
            StreamReader reader = null;
            MemoryStream stream = null;

            try
            {
                stream = new MemoryStream();
                var xsn = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the serializer from adding
                // its default xsi and xsd declarations to the root.
                xsn.Add(string.Empty, string.Empty);
                Serializer.Serialize(stream, this, xsn);
                stream.Seek(0, SeekOrigin.Begin);
                reader = new StreamReader(stream, System.Text.Encoding.UTF8);

                var settings = GetXmlValidationSettings(Schemas);
                var xmlReader = XmlReader.Create(reader, settings);
                var sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
                while (xmlReader.Read())
                {
                    // Non-element nodes, including the serializer's own declaration, yield an
                    // empty string and are skipped, which leaves only the declaration written
                    // above.
                    string str = xmlReader.ReadOuterXml();
                    if (str != string.Empty)
                    {
                        sb.AppendLine(str);
                    }
                }

                xmlReader.Close();
                return sb.ToString();
            }
            catch (XmlSchemaValidationException)
            {
                throw new InvalidDataException();
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }

                if (stream != null)
                {
                    stream.Dispose();
                }
            }
        }
    }
}
