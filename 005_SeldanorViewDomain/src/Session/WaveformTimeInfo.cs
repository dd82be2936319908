/*
 * Describes the time axis of a waveform by its start and stop offsets, resolution and digit count.
 * Instances can be created only inside this assembly, and equality tolerates tiny float
 * differences.
 */
using System;
namespace Seldanor.View.Domain.Session {
    public class WaveformTimeInfo {

        public float StartOffset { get; }
        public float StopOffset { get; }
        public float Resolution { get; private set; }
        public uint Digits { get; private set; }

        internal WaveformTimeInfo(float startOffset, float stopOffset, float resolution, uint digits) {
            StartOffset = startOffset;
            StopOffset = stopOffset;
            Resolution = resolution;
            Digits = digits;
        }

        public override bool Equals(object obj) {
            WaveformTimeInfo other = obj as WaveformTimeInfo;
            if (other == null) {
                return false;
            }
            // Offsets and resolution count as equal when they differ by less than this, while
            // Digits must match exactly.
            const float epsilon = 1E-9f;
            var startOffsetEqual = Math.Abs(other.StartOffset - StartOffset) < epsilon;
            var stopOffsetEqual = Math.Abs(other.StopOffset - StopOffset) < epsilon;
            var resolutionEqual = Math.Abs(other.Resolution - Resolution) < epsilon;
            var digitsEqual = other.Digits == Digits;
            return startOffsetEqual && stopOffsetEqual && resolutionEqual && digitsEqual;
        }

        /// <summary>
        /// Only the two offsets feed the hash.
        /// </summary>
        public override int GetHashCode() {
            return StartOffset.GetHashCode() ^ StopOffset.GetHashCode();
        }
    }
}
