/*
 * Loads a saved session file into a Session. The stream is parsed into an XML document, and the
 * root is checked for the expected name and for version and md5 attributes. The version is
 * compared with the highest supported one, and the stored MD5 is checked against a hash of the
 * root's inner XML before the content is read into a new session. Structural problems surface as
 * XmlSyntaxException, a newer version as NotSupportedException, and a hash mismatch as
 * InvalidDataException. SessionWriter uses the same XML loading step, so both sides hash the same
 * parsed form.
 */
using System;
using System.IO;
using System.Security;
using System.Xml;
using System.Xml.Schema;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Properties;
using System.Linq;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.Language;

namespace Seldanor.View.Domain.FileIO
{
    /// <summary>
    /// Represents a class for reading sessions from streams.
    /// </summary>
    public class SessionReader
    {
        /// <summary>
        /// The schema text comes from embedded resources and is added to each loaded document's
        /// schema set.
        /// </summary>
        public static string Schema = Resources.X2View;

        public static Session.Session ReadSession(Stream stream, int fileVersion)
        {
            var doc = ReadSessionFileToXmlDoc(stream);
            
            var x2ViewElement = doc.DocumentElement;
            if (x2ViewElement == null)
                throw new XmlSyntaxException(Strings.OpenFile_ErrorMessageBox_NotX2ViewFile);
            if (x2ViewElement.Name != "X2View")
                throw new XmlSyntaxException(Strings.OpenFile_ErrorMessageBox_NotX2ViewFile);

            var versionAttribute = x2ViewElement.Attributes["version"];

            if (versionAttribute == null)
                throw new XmlSyntaxException(Strings.OpenFile_ErrorMessageBox_NotX2ViewFile);

            int version;
            if (!int.TryParse(versionAttribute.Value, out version))
                throw new XmlSyntaxException(Strings.OpenFile_ErrorMessageBox_NotX2ViewFile);

            var md5Attribute = x2ViewElement.Attributes["md5"];

            if (md5Attribute == null)
                throw new XmlSyntaxException(Strings.OpenFile_ErrorMessageBox_NotX2ViewFile);

            // Files carrying a version number above fileVersion are refused. Equal or lower
            // versions are accepted, and the file's version is kept in PreviousFileVersion.
            if (version > fileVersion)
                throw new NotSupportedException(Strings.SessionReader_ReadSession_version_too_old);

            var session = new Session.Session { PreviousFileVersion = version };

            var md5 = x2ViewElement.GetAttribute("md5");
            // The hash covers only the root's inner XML, so the root's own attributes, md5
            // included, are outside it.
            var innerXml = doc.DocumentElement.InnerXml;
            using (var alg = System.Security.Cryptography.MD5.Create())
            {
                if (!Md5Utilities.VerifyMd5Hash(alg, innerXml, md5))
                    throw new InvalidDataException(Strings.SessionReader_ReadSession_The_file_is_corrupted_);
            }

            SessionReaders.ReadSessionVersion0Or1Or2(doc, session, version);


            return session;
        }

        internal static XmlDocument ReadSessionFileToXmlDoc(Stream stream)
        {
            var doc = new XmlDocument();
            var schemaSet = new XmlSchemaSet();

            // Whitespace nodes are kept so that InnerXml keeps the layout of the file, which both
            // the writer and this reader hash.
            var settings = new XmlReaderSettings { IgnoreWhitespace = false };
            using (var xReader = XmlReader.Create(stream, settings))
            {
                using (var schemaReader = XmlReader.Create(new StringReader(Schema)))
                {
                    schemaSet.Add(null, schemaReader);
                }

                try
                {
                    // Only XmlException is translated here; other failures, such as stream errors,
                    // propagate unchanged.
                    doc.Load(xReader);
                }
                catch (XmlException)
                {
                    throw new XmlSyntaxException(Strings.OpenFile_ErrorMessageBox_NotX2ViewFile);
                }
            }

            doc.Schemas = schemaSet;
            return doc;
        }
    }
}
