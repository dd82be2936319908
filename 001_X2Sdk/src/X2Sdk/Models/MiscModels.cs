/*
 * Defines the survey, sensor and measurement state enums.
 */
namespace X2Sdk.Models
{
	public enum SurveyTrigMode
	{
		Auto,
		Manual,
		ZeroAdjust,
		ZeroReset
	}

	/// <summary>
	/// Booting is an alias of NotReady, so the two values compare equal.
	/// </summary>
	public enum SensorStatus { Ready, NotReady, Disconnected, Failed, Booting = NotReady }

	public enum SensorType { Intermittent, Continuous }

	public enum MeasurementType { Template, Progressed, Completed }

	public enum SurveyState { Idle, Measuring }

}
