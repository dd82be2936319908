namespace Seldanor.View.Domain.InstrumentCommunication
{
    public enum SurveyState
    {
        Idle,
        Measuring,
        // The name the GUI uses for a running survey measurement.
        SURVEY_STARTED = Measuring
    }
}
