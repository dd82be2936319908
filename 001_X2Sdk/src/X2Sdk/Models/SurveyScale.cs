namespace X2Sdk.Models
{
    /// <summary>
    /// Model class for survey scale.
    /// </summary>
    public class SurveyScale
    {
        /// <summary>
        /// Gets the peak value.
        /// </summary>
        public float Peak { get; private set; }

        /// <summary>
        /// Gets the level.
        /// </summary>
        public float Level { get; private set; }

        /// <summary>
        /// Gets a value indicating whether saturated.
        /// </summary>
        public bool Saturated { get; private set; }

        public SurveyScale(float peak, float level, bool saturated)
        {
            Peak = peak;
            Level = level;
            Saturated = saturated;
        }

        /// <summary>
        /// Peak and level are compared exactly with float.Equals, so values that differ by rounding
        /// are unequal; NaN equals NaN here.
        /// </summary>
        public override bool Equals(object obj)
        {
            var that = obj as SurveyScale;
            if (that == null)
            {
                return false;
            }

            var peakEqual = Peak.Equals(that.Peak);
            var levelEqual = Level.Equals(that.Level);
            var saturatedEqual = Saturated.Equals(that.Saturated);

            return peakEqual && levelEqual && saturatedEqual;
        }

        public override int GetHashCode()
        {
            // XOR of the three hashes is order-insensitive, so swapping peak and level gives the
            // same hash.
            return Peak.GetHashCode() ^ Level.GetHashCode() ^
                   Saturated.GetHashCode();
        }
    }
}
