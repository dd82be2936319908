using System;

namespace X2Sdk.Models
{
    /// <summary>
    /// Model class for survey modes.
    /// </summary>
    public class SurveyMode
    {
        /// <summary>
        /// Gets the trigger mode.
        /// </summary>
        public SurveyTrigMode TrigMode { get; private set; }

        /// <summary>
        /// Gets the measurement state.
        /// </summary>
        public SurveyState State { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SurveyMode" /> class.
        /// </summary>
        /// <param name="trigMode">The trigger mode.</param>
        /// <param name="state">The state.</param>
        public SurveyMode(SurveyTrigMode trigMode, SurveyState state)
        {
            TrigMode = trigMode;
            State = state;
        }

        /// <summary>
        /// Equality compares both the trigger mode and the state.
        /// </summary>
        public override bool Equals(object obj)
        {
            var that = obj as SurveyMode;
            if (that == null)
            {
                return false;
            }

            var trigModeEqual = TrigMode.Equals(that.TrigMode);
            var stateEqual = State.Equals(that.State);

            return trigModeEqual && stateEqual;
        }

        public override int GetHashCode()
        {
            // Distinct multipliers keep swapped values apart; for example, trigger 1 with state 0
            // hashes to 23, while trigger 0 with state 1 hashes to 37.
            return (int)TrigMode * 23 + (int)State * 37;
        }
    }
}
