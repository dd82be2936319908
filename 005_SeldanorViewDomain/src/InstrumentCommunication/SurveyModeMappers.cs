/*
 * Converts survey-mode data from the X2Sdk types into this namespace's own types.
 * MapSurveyModeChangedArgs hands the nested mode to MapSurveyMode and copies IsFromBu unchanged.
 * MapSurveyMode then maps the trigger mode and the state separately through the two enum switches.
 * An enum value with no matching case makes the mapping throw rather than fall back to a default.
 */
namespace Seldanor.View.Domain.InstrumentCommunication
{
    public static class SurveyModeMappers
    {
        public static SurveyModeChangedArgs MapSurveyModeChangedArgs(X2Sdk.Devices.SurveySensor.SurveyModeChangedArgs sdkSurveyModeChangedArgs)
        {
            return new SurveyModeChangedArgs(MapSurveyMode(sdkSurveyModeChangedArgs.SurveyMode), sdkSurveyModeChangedArgs.IsFromBu);
        }

        public static SurveyMode MapSurveyMode(X2Sdk.Models.SurveyMode sdkSurveyMode)
        {
            return new SurveyMode(MapTrigMode(sdkSurveyMode.TrigMode), MapSurveyState(sdkSurveyMode.State));
        }

        public static SurveyState MapSurveyState(X2Sdk.Models.SurveyState surveyState)
        {
            switch (surveyState)
            {
                case X2Sdk.Models.SurveyState.Idle:
                    return SurveyState.Idle;
                case X2Sdk.Models.SurveyState.Measuring:
                    return SurveyState.Measuring;
                // Only Idle and Measuring map; any other SDK state raises
                // IdentityNotMappedException, naming the value in the message.
                default: throw new System.Security.Principal.IdentityNotMappedException("SurveyState " + surveyState.ToString() + " could not be mapped.");
            }
        }

        public static SurveyTrigMode MapTrigMode(X2Sdk.Models.SurveyTrigMode surveyTrigMode)
        {
            switch (surveyTrigMode)
            {
                case X2Sdk.Models.SurveyTrigMode.Auto:
                    return SurveyTrigMode.Auto;
                case X2Sdk.Models.SurveyTrigMode.Manual:
                    return SurveyTrigMode.Manual;
                case X2Sdk.Models.SurveyTrigMode.ZeroAdjust:
                    return SurveyTrigMode.ZeroAdjust;
                case X2Sdk.Models.SurveyTrigMode.ZeroReset:
                    return SurveyTrigMode.ZeroReset;
                // Each of the four known trigger modes maps by name, and an unknown value throws
                // the same exception, so a new SDK member fails here instead of passing through.
                default: throw new System.Security.Principal.IdentityNotMappedException("SurveyTrigMode " + surveyTrigMode.ToString() + " could not be mapped.");
            }
        }
    }
}
