using System;
using System.Linq;

namespace X2Sdk.Models
{
    /// <summary>
    /// Represents a waveform.
    /// </summary>
    public class Waveform
    {
        /// <summary>
        /// Gets the samples.
        /// </summary>
        public float[] Samples { get; private set; }

        /// <summary>
        /// Gets the sample rate.
        /// </summary>
        public float SampleRate { get; private set; }

        /// <summary>
        /// Gets the time origin.
        /// </summary>
        public float TimeOrigin { get; private set; }

        /// <summary>
        /// Gets the unit.
        /// </summary>
        public string Unit { get; private set; }

        /// <summary>
        /// Gets the time information.
        /// </summary>
        public WaveformTimeInfo TimeInfo { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance has time information.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has time information; otherwise, <c>false</c>.
        /// </value>
        public bool HasTimeInfo
        {
            get { return TimeInfo != null; }
        }

        /// <summary>
        /// Samples and unit must be non-null because Equals dereferences them; a null timeInfo
        /// means the waveform has no time information.
        /// </summary>
        internal Waveform(float[] samples, float sampleRate, float timeOrigin, string unit, WaveformTimeInfo timeInfo = null)
        {
            if (samples == null)
            {
                throw new ArgumentNullException("samples");
            }

            if (unit == null)
            {
                throw new ArgumentNullException("unit");
            }

            Samples = samples;
            SampleRate = sampleRate;
            TimeOrigin = timeOrigin;
            Unit = unit;
            TimeInfo = timeInfo;
        }

        public override bool Equals(object obj)
        {
            var that = obj as Waveform;
            if (that == null)
            {
                return false;
            }

            // The tolerance is below float resolution for most values, so in practice only
            // near-identical rates and origins compare equal.
            const float epsilon = 0.000000001f;

            // Samples are compared element by element, in order.
            var samplesEqual = that.Samples.SequenceEqual(Samples);
            var sampleRateEqual = Math.Abs(that.SampleRate - SampleRate) < epsilon;
            var timeOriginEqual = Math.Abs(that.TimeOrigin - TimeOrigin) < epsilon;
            var unitEqual = that.Unit.Equals(Unit);
            // Two waveforms that both lack time information count as equal on that field.
            var timeInfoEqual = that.TimeInfo == null ? TimeInfo == null : that.TimeInfo.Equals(TimeInfo);

            return samplesEqual && sampleRateEqual && timeOriginEqual && unitEqual && timeInfoEqual;
        }

        public override int GetHashCode()
        {
            // Only the sample count and truncated rate are hashed, so equal waveforms always hash
            // alike; for example, 1000 samples at 44.1 gives 1000 ^ 44.
            return Samples.Length ^ (int)SampleRate;
        }
    }
}
