/*
 * Lists four survey trigger modes, including zero adjust and zero reset.
 */
namespace Seldanor.View.Domain.InstrumentCommunication
{
    public enum SurveyTrigMode
    {
        Auto,
        Manual,
        ZeroAdjust, 
        ZeroReset
    }
}
