/*
 * Reads a MetaInfo document into collections of identities, packages and firmwares; writing
 * throws. Read walks the root's direct children and dispatches each one by element name to a
 * static reader. Every failure is wrapped in an XmlException whose inner exception holds the
 * cause.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using X2Sdk.Models;

namespace X2Sdk.Translators
{
    public class MetaInfoTranslator : XmlTranslator<MetaInfo>
    {
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override MetaInfo Read(string xml)
        {
            var doc = new XmlDocument();

            try
            {
                doc.LoadXml(xml);
                var rootElem = doc.SelectSingleNode("/MetaInfo");
                if (rootElem == null)
                {
                    // This exception is raised inside the try, so the catch below wraps it too.
                    // Callers see the missing-root message as the inner exception.
                    throw new XmlException("No MetaInfo root element found in XML.");
                }

                var identities = new Collection<Identity>();
                var apks = new Collection<Apk>();
                var firmwares = new Collection<Firmware>();

                foreach (XmlNode node in rootElem.ChildNodes)
                {
                    // Children with any other name, such as comments, fall through the switch and
                    // are ignored. Repeated elements are all kept, in document order.
                    switch (node.Name)
                    {
                        case "Identity":
                            identities.Add(ReadIdentity(node));
                            break;

                        case "Apk":
                            apks.Add(ReadApk(node));
                            break;
                        case "Firmware":
                            firmwares.Add(ReadFirmware(node));
                            break;
                    }
                }

                return new MetaInfo(identities, apks, firmwares);
            }
            catch(Exception e)
            {
                throw new XmlException("Exception thrown when reading identity.", e);
            }
        }

        public override string Write(MetaInfo obj)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// All four identity attributes are required. A missing one throws NullReferenceException,
        /// which Read wraps.
        /// </summary>
        private static Identity ReadIdentity(XmlNode node)
        {
            var name = node.Attributes["name"].Value;
            var articleNumber = node.Attributes["articleNumber"].Value;
            var serialNumber = node.Attributes["serialNumber"].Value;
            var uniqueId = node.Attributes["uniqueId"].Value;
            return new Identity(name, articleNumber, serialNumber, uniqueId);
        }

        private static Apk ReadApk(XmlNode node)
        {
            var package = node.Attributes["package"].Value;
            // Version code and interface generation go through int.Parse with the current culture,
            // and all four attributes are required.
            var versionCode = int.Parse(node.Attributes["versionCode"].Value);
            var versionName = node.Attributes["versionName"].Value;
            var interfaceGeneration = int.Parse(node.Attributes["interfaceGeneration"].Value);

            return new Apk(package, versionCode, versionName, interfaceGeneration);
        }

        private static Firmware ReadFirmware(XmlNode node)
        {
            var name = node.Attributes["name"].Value;
            // Unlike the package reader, the firmware reader keeps the version code as a string.
            var versionCode = node.Attributes["versionCode"].Value;
            var versionName = node.Attributes["versionName"].Value;
            // pcInterfaceGeneration is optional. When it is absent the value stays null, and when
            // present it must parse as an integer.
            var pcIfaceGenAttr = node.Attributes["pcInterfaceGeneration"];
            int? pcIfaceGen = null;
            if (pcIfaceGenAttr != null)
            {
                pcIfaceGen = int.Parse(pcIfaceGenAttr.Value);
            }

            return new Firmware(name, versionCode, versionName, pcIfaceGen);
        }
    }
}
