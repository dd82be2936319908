using System;

namespace X2Sdk.Models
{
    /// <summary>
    /// Represents time information from a waveform.
    /// </summary>
    public class WaveformTimeInfo
    {
        /// <summary>
        /// Gets the start offset.
        /// </summary>
        public float StartOffset { get; private set; }

        /// <summary>
        /// Gets the stop offset.
        /// </summary>
        public float StopOffset { get; private set; }

        /// <summary>
        /// Gets the resolution.
        /// </summary>
        public float Resolution { get; private set; }

        /// <summary>
        /// Gets the number of digits the time has.
        /// </summary>
        public uint Digits { get; private set; }

        /// <summary>
        /// Values are stored as given; no ordering of start and stop is enforced.
        /// </summary>
        internal WaveformTimeInfo(float startOffset, float stopOffset, float resolution, uint digits)
        {
            StartOffset = startOffset;
            StopOffset = stopOffset;
            Resolution = resolution;
            Digits = digits;
        }

        public override bool Equals(object obj)
        {
            var that = obj as WaveformTimeInfo;
            if (that == null)
            {
                return false;
            }

            // With this tolerance, offsets and resolution must be practically identical to match.
            const float epsilon = 0.000000001f;

            var startOffsetEqual = Math.Abs(that.StartOffset - StartOffset) < epsilon;
            var stopOffsetEqual = Math.Abs(that.StopOffset - StopOffset) < epsilon;
            var resolutionEqual = Math.Abs(that.Resolution - Resolution) < epsilon;
            var digitsEqual = that.Digits == Digits;

            return startOffsetEqual && stopOffsetEqual && resolutionEqual && digitsEqual;
        }

        public override int GetHashCode()
        {
            // Resolution and digits are left out of the hash, which stays consistent with Equals
            // because equal objects still share offsets.
            return StartOffset.GetHashCode() ^ StopOffset.GetHashCode();
        }
    }
}
