/*
 * Holds a trigger mode and a survey state, both set only through the constructor.
 */
namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class SurveyMode
    {
        public SurveyMode(SurveyTrigMode trigMode, SurveyState state)
        {
            TrigMode = trigMode;
            State = state;
        }

        public SurveyTrigMode TrigMode { get; private set; }

        public SurveyState State { get; private set; }
    }
}
