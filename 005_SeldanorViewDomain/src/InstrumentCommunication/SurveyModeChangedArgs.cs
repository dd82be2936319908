/*
 * Carries a SurveyMode together with the IsFromBu flag; both values are fixed in the constructor.
 */
namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class SurveyModeChangedArgs
    {
        public SurveyModeChangedArgs(SurveyMode surveyMode, bool isFromBu)
        {
            this.SurveyMode = surveyMode;
            IsFromBu = isFromBu;
        }

        public SurveyMode SurveyMode { get; private set; }

        public bool IsFromBu { get; private set; }
    }
}
