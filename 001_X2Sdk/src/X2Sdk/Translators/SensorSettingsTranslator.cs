/*
 * Converts probe settings between XML and SensorSettings in both directions. Read walks the
 * Settings root's children, records each key in order and sends each element to a boolean, enum or
 * range reader. Write rebuilds the same shape from the object's keys. The shared tag and attribute
 * constants keep both directions on the same names, and doubles use the base class's
 * invariant-culture helpers.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using X2Sdk.Models;

namespace X2Sdk.Translators
{
    public class SensorSettingsTranslator : XmlTranslator<SensorSettings>
    {
        private const string tagSettings = "Settings";
        private const string tagBooleansetting = "BooleanSetting";
        private const string tagEnumsetting = "EnumSetting";
        private const string tagRangesetting = "RangeSetting";
        private const string tagValue = "Value";
        private const string tagEntry = "Entry";
        private const string tagEntries = "Entries";

        private const string attrKey = "key";
        private const string attrName = "name";
        private const string attrProbekey = "probeKey";
        private const string attrMin = "min";
        private const string attrStep = "step";
        private const string attrMax = "max";
        private const string attrUnit = "unit";

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override SensorSettings Read(string xml)
        {
            var doc = new XmlDocument();

            // Every exception inside, including a malformed document or a missing root, is
            // rethrown as an XmlException with the cause as its inner exception.
            try
            {
                doc.LoadXml(xml);
                var keys = new Collection<string>();
                var booleanSettings = new Collection<BooleanSetting>();
                var enumSettings = new Collection<EnumSetting>();
                var rangeSettings = new Collection<RangeSetting>();

                var settingsNode = doc.SelectSingleNode("/" + tagSettings);
                var probeKey = settingsNode.Attributes[attrProbekey].Value;

                foreach (XmlNode node in settingsNode.ChildNodes)
                {
                    // Each child must carry key and name attributes. The key is recorded before
                    // the element name is checked, so a child with an unrecognised name still
                    // appears in the keys but in none of the typed collections.
                    var settingKey = node.Attributes[attrKey].Value;
                    var settingName = node.Attributes[attrName].Value;
                    keys.Add(settingKey);
                    if (node.Name == tagBooleansetting)
                    {
                        booleanSettings.Add(ReadBooleanSetting(settingKey, settingName, node));
                    }
                    else if (node.Name == tagEnumsetting)
                    {
                        enumSettings.Add(ReadEnumSetting(settingKey, settingName, node));
                    }
                    else if (node.Name == tagRangesetting)
                    {
                        rangeSettings.Add(ReadRangeSetting(settingKey, settingName, node));
                    }
                }

                return new SensorSettings(probeKey, keys, booleanSettings, enumSettings, rangeSettings);
            }
            catch (Exception e)
            {
                throw new XmlException("Exception thrown when reading sensor settings.", e);
            }
        }

        public override string Write(SensorSettings obj)
        {
            var doc = new XmlDocument();

            var node = doc.CreateElement(tagSettings);

            CreateAttribute(doc, node, attrProbekey, obj.SensorKey);

            // Keys are written in the object's order. Boolean is checked before enum and range, so
            // a key held by several collections is written once as the first match, and a key held
            // by none is skipped.
            foreach (var key in obj.Keys)
            {
                XmlNode settingNode = null;

                if (obj.HasBooleanSetting(key))
                {
                    settingNode = WriteBooleanSetting(obj.BooleanSetting(key), doc);
                }
                else if (obj.HasEnumSetting(key))
                {
                    settingNode = WriteEnumSetting(obj.EnumSetting(key), doc);
                }
                else if (obj.HasRangeSetting(key))
                {
                    settingNode = WriteRangeSetting(obj.RangeSetting(key), doc);
                }

                if (settingNode != null)
                {
                    // The key attribute is added after the typed writer has set its own
                    // attributes, so it comes last on each setting element.
                    CreateAttribute(doc, settingNode, attrKey, key);
                    node.AppendChild(settingNode);
                }
            }

            doc.AppendChild(node);
            // InnerXml returns the markup without an XML declaration, since none was added to the
            // document.
            return doc.InnerXml;
        }

        private static XmlNode WriteBooleanSetting(BooleanSetting setting, XmlDocument document)
        {
            var elem = document.CreateElement(tagBooleansetting);
            CreateAttribute(document, elem, attrName, setting.Name);

            var valueElem = document.CreateElement(tagValue);
            // bool.ToString gives "True" or "False", and bool.Parse on the read side accepts
            // either case, so the value round-trips.
            valueElem.InnerText = setting.Value.ToString();

            elem.AppendChild(valueElem);

            return elem;
        }

        private static XmlNode WriteEnumSetting(EnumSetting setting, XmlDocument document)
        {
            var elem = document.CreateElement(tagEnumsetting);
            CreateAttribute(document, elem, attrName, setting.Name);

            var entrysElem = document.CreateElement(tagEntries);

            // Entries are written before Value. The reader finds Value by name, so this order does
            // not matter when reading back.
            foreach (var entry in setting.Entries)
            {
                var entryElem = document.CreateElement(tagEntry);
                CreateAttribute(document, entryElem, attrKey, entry.Key);
                CreateAttribute(document, entryElem, attrName, entry.Name);
                entrysElem.AppendChild(entryElem);
            }

            elem.AppendChild(entrysElem);

            var valueElem = document.CreateElement(tagValue);
            // The selected entry's key is written, so the selected entry must be non-null here.
            valueElem.InnerText = setting.Value.Key;
            elem.AppendChild(valueElem);

            return elem;
        }

        private XmlNode WriteRangeSetting(RangeSetting setting, XmlDocument document)
        {
            var elem = document.CreateElement(tagRangesetting);
            CreateAttribute(document, elem, attrName, setting.Name);
            // Limits and value use the invariant culture, so 0.5 is written as "0.5" even on hosts
            // whose decimal separator is a comma.
            CreateAttribute(document, elem, attrMin, DoubleToString(setting.Min));
            CreateAttribute(document, elem, attrStep, DoubleToString(setting.Step));
            CreateAttribute(document, elem, attrMax, DoubleToString(setting.Max));
            CreateAttribute(document, elem, attrUnit, setting.Unit);

            var valueElem = document.CreateElement(tagValue);
            // The value element is the only child, which ReadRangeSetting relies on when it takes
            // FirstChild.
            valueElem.InnerXml = DoubleToString(setting.Value);
            elem.AppendChild(valueElem);
            return elem;
        }

        /// <summary>
        /// Creates an empty attribute, appends it, then sets its value through a lookup by the same
        /// name.
        /// </summary>
        private static void CreateAttribute(XmlDocument document, XmlNode node, string attr, string value)
        {
            node.Attributes.Append(document.CreateAttribute(attr));
            node.Attributes[attr].Value = value;
        }

        private static BooleanSetting ReadBooleanSetting(string key, string name, XmlNode node)
        {
            // The value is taken from the first child, so Value must come before any other child
            // element.
            var value = node.FirstChild.InnerText;
            return new BooleanSetting(key, name, bool.Parse(value));
        }

        private static EnumSetting ReadEnumSetting(string key, string name, XmlNode node)
        {
            var value = node.SelectSingleNode(tagValue).InnerText;
            var items = new Collection<EnumSettingEntry>();
            EnumSettingEntry sel = null;

            // Any element under Entries counts as an entry. Keys are compared exactly. If none
            // matches the Value text the selection stays null, and if several match the last one
            // wins.
            foreach (XmlNode itemNode in node.SelectNodes("./Entries/*"))
            {
                var itemKey = itemNode.Attributes[attrKey].Value;
                var itemName = itemNode.Attributes[attrName].Value;
                var item = new EnumSettingEntry(itemKey, itemName);
                items.Add(item);

                if (itemKey == value)
                {
                    sel = item;
                }
            }

            return new EnumSetting(key, name, sel, items);
        }

        private RangeSetting ReadRangeSetting(string key, string name, XmlNode node)
        {
            var min = StringToDouble(node.Attributes[attrMin].Value);
            var step = StringToDouble(node.Attributes[attrStep].Value);
            var max = StringToDouble(node.Attributes[attrMax].Value);
            // min, step, max and unit are required attributes, and the value is read from the
            // first child as an invariant-culture double.
            var value = StringToDouble(node.FirstChild.InnerText);
            var unit = node.Attributes[attrUnit].Value;
            return new RangeSetting(key, name, value, min, step, max, unit);
        }
    }
}
