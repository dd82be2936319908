/*
 * A get-only holder pairing a lid type with two parallel groups, GM and SS. Each group has a
 * percentage float plus a scaled and an unscaled MeasurementValue.
 */
namespace R1Sdk.Models
{

    public class CfPreviewReport
    {
        public R1Sdk.Models.LidType LidType { get; }
        public float GmCfPercent { get; }
        public MeasurementValue GmScaledValue { get; }
        public MeasurementValue GmUnscaledValue { get; }
        public float SsCfPercent { get; }
        public MeasurementValue SsScaledValue { get; }
        public MeasurementValue SsUnscaledValue { get; }

        /// <summary>
        /// Arguments are positional: GM percent, scaled, unscaled, then the same three for SS.
        /// Swapping the two MeasurementValue arguments compiles without warning, since their types
        /// match.
        /// </summary>
        public CfPreviewReport(LidType lidType, float gmCfPercent, MeasurementValue gmScaledValue, MeasurementValue gmUnscaledValue, float ssCfPercent, MeasurementValue ssScaledValue, MeasurementValue ssUnscaledValue)
        {
            LidType = lidType;
            GmCfPercent = gmCfPercent;
            GmScaledValue = gmScaledValue;
            GmUnscaledValue = gmUnscaledValue;
            SsCfPercent = ssCfPercent;
            SsScaledValue = ssScaledValue;
            SsUnscaledValue = ssUnscaledValue;
        }
    }
}
