/*
 * Reads a SurveyScale element into a peak, a level and a saturation flag; writing throws, and read
 * failures are rethrown as XmlException.
 */
using System;
using System.Globalization;
using System.Xml;
using X2Sdk.Models;

namespace X2Sdk.Translators
{
    public class SurveyScaleTranslator : XmlTranslator<SurveyScale>
    {
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override SurveyScale Read(string xml)
        {
            var doc = new XmlDocument();

            try
            {
                doc.LoadXml(xml);

                var node = doc.SelectSingleNode("/SurveyScale");

                // peak is required and is parsed with the invariant culture.
                var peak = float.Parse(node.Attributes["peak"].Value, CultureInfo.InvariantCulture);
                // saturated is optional. A missing attribute, or one that bool.TryParse rejects,
                // leaves it false.
                var saturated = false;
                var attr = node.Attributes["saturated"];
                if (attr != null)
                {
                    bool.TryParse(attr.Value, out saturated);
                }

                // The level is the element text, so <SurveyScale peak="3.5"
                // saturated="true">1.25</SurveyScale> gives peak 3.5, level 1.25 and saturated
                // true.
                var level = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
                return new SurveyScale(peak, level, saturated);
            }
            catch (Exception e)
            {
                throw new XmlException("Exception thrown when reading survey scale.", e);
            }
        }

        public override string Write(SurveyScale surveyScale)
        {
            throw new InvalidOperationException("Writing is not supported for surveyscale.");
        }
    }
}
