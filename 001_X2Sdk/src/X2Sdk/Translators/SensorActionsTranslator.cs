/*
 * Reads a ProbeActions XML element into a collection of sensor actions. Each Action child becomes
 * a SensorAction, and each ToggleAction child becomes a ToggleSensorAction with on and off labels
 * and a current state. Writing is not supported and throws.
 */
using System.Collections.ObjectModel;
using System.Xml;
using X2Sdk.Models;

namespace X2Sdk.Translators
{
    public class SensorActionsTranslator : XmlTranslator<Collection<SensorAction>>
    {
        public override bool CanRead => true;

        public override bool CanWrite => false;

        public override Collection<SensorAction> Read(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var actions = new Collection<SensorAction>();

            // Children are visited in document order. Elements with other names, and non-element
            // nodes, match no case and are skipped.
            foreach (XmlNode node in doc.SelectSingleNode("/ProbeActions"))
                switch (node.Name)
                {
                    case "Action":
                        actions.Add(ParseAction(node));
                        break;

                    case "ToggleAction":
                        actions.Add(ParseToggleAction(node));
                        break;
                }

            return actions;
        }

        private static SensorAction ParseAction(XmlNode node)
        {
            var key = node.Attributes["key"].Value;
            var name = node.Attributes["name"].Value;
            // bool.Parse accepts "true" or "false" in any case; any other text throws
            // FormatException, as does a missing attribute.
            var available = bool.Parse(node.Attributes["available"].Value);
            return new SensorAction(key, name, available);
        }

        private static ToggleSensorAction ParseToggleAction(XmlNode node)
        {
            // Reuses ParseAction for key, name and availability, then builds a new toggle object;
            // the intermediate SensorAction is discarded.
            var action = ParseAction(node);
            var onState = node.SelectSingleNode("On").InnerText;
            var offState = node.SelectSingleNode("Off").InnerText;
            var state = bool.Parse(node.Attributes["state"].Value);
            return new ToggleSensorAction(action.Key, action.Name, action.Available, onState, offState, state);
        }

        public override string Write(Collection<SensorAction> obj)
        {
            throw new System.InvalidOperationException();
        }
    }
}
