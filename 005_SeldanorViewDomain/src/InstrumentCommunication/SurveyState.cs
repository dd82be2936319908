namespace Seldanor.View.Domain.InstrumentCommunication
{
    public enum SurveyState
    {
        Idle,
        Measuring
    }
}
