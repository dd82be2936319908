using System;

namespace Seldanor.View.Domain.Session
{
    /// <summary>
    /// The samples of one measurement item over time: XSamples hold the times, YSamples the
    /// values, both of the same length.
    /// </summary>
    public class Waveform
    {
        public Waveform(string unit, string key, string label, float sampleRate, float[] xSamples, float[] ySamples, int digits, float timeOrigin, WaveformTimeInfo timeInfo)
        {
            Unit = unit;
            Key = key;
            Label = label;
            SampleRate = sampleRate;
            XSamples = xSamples;
            YSamples = ySamples;
            Digits = digits;
            TimeOrigin = timeOrigin;
            TimeInfo = timeInfo;
        }

        public string Unit { get; }
        public string Key { get; private set; }
        public string Label { get; }
        public float SampleRate { get; }
        public float[] XSamples { get; }
        public float[] YSamples { get; }
        public int Digits { get; }
        public float TimeOrigin { get; }
        public WaveformTimeInfo TimeInfo { get; }
        public int SampleCount => YSamples.Length;

        /// <summary>
        /// Used when the key of a measurement item is renamed to its latest form.
        /// </summary>
        public void ModifyKey(string key)
        {
            Key = key;
        }

        /// <summary>
        /// Resamples the samples linearly to the given count over the same span, so the first and
        /// last sample stay as they are.
        /// </summary>
        public static float[] Interpolate(int count, float[] samples)
        {
            var result = new float[count];
            if (count == 0 || samples.Length == 0)
            {
                return result;
            }
            if (count == 1 || samples.Length == 1)
            {
                for (var i = 0; i < count; i++)
                {
                    result[i] = samples[0];
                }
                return result;
            }

            double step = (samples.Length - 1) / (double)(count - 1);
            for (var i = 0; i < count; i++)
            {
                double position = i * step;
                var index = Math.Min((int)position, samples.Length - 2);
                double fraction = position - index;
                result[i] = (float)(samples[index] + (samples[index + 1] - samples[index]) * fraction);
            }
            return result;
        }
    }
}
