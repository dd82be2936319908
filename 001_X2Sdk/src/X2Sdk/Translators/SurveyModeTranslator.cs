/*
 * Converts a survey mode between XML and SurveyMode. In both Read and Write, the trigger mode is
 * the name of the single child of SurveyMode and the state is that child's text.
 */
using System;
using System.Xml;
using X2Sdk.Models;

namespace X2Sdk.Translators
{
    public class SurveyModeTranslator : XmlTranslator<SurveyMode>
    {
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override SurveyMode Read(string xml)
        {
            var doc = new XmlDocument();

            try
            {
                doc.LoadXml(xml);
                // The four child names are tried in this order and the first one found is used. If
                // none exists, rootNode is null and the next line throws, which the catch wraps in
                // an XmlException.
                var rootNode =
                    doc.SelectSingleNode("/SurveyMode/Manual") ?? doc.SelectSingleNode("/SurveyMode/Auto")
                        ?? doc.SelectSingleNode("/SurveyMode/ZeroAdjust")
                        ?? doc.SelectSingleNode("/SurveyMode/ZeroReset");

                var trigModeValue = ParseSurveyTrigMode(rootNode.Name);
                var stateValue = ParseSurveyState(rootNode.InnerText);
                return new SurveyMode(trigModeValue, stateValue);
            }
            catch (Exception e)
            {
                throw new XmlException("Exception thrown when reading survey mode.", e);
            }
        }

        private static SurveyTrigMode ParseSurveyTrigMode(string trigMode)
        {
            SurveyTrigMode trigModeValue;
            // Parsing is case-insensitive, and an unknown name yields the enum's default value.
            Enum.TryParse(trigMode, true, out trigModeValue);

            return trigModeValue;
        }

        private static SurveyState ParseSurveyState(string state)
        {
            SurveyState stateValue;
            Enum.TryParse(state, true, out stateValue);
            return stateValue;
        }

        public override string Write(SurveyMode surveyMode)
        {
            var doc = new XmlDocument();

            var rootNode = doc.CreateElement("SurveyMode");
            // The element name is the trigger mode's enum member name, so Read can find it again
            // only when that name is one of the four it searches for.
            var trigModeNode = doc.CreateElement(surveyMode.TrigMode.ToString());
            trigModeNode.InnerText = surveyMode.State.ToString();

            doc.AppendChild(rootNode);
            rootNode.AppendChild(trigModeNode);

            return doc.InnerXml;
        }
    }
}
