/*
 * Builds the rate waveform of an R1 measurement, first from samples streamed while it runs and
 * then, if those fall short of its duration, by reading the rest from the instrument's history.
 * AddNewSample adds one value per live sample. Finish decides whether the live buffer is enough or
 * a background fetch is needed, and both paths end in SetWaveform, which attaches the waveform and
 * raises WaveformReady. During a fetch, MeasurementFetching and RemainingFetchSeconds can be
 * polled; a failed fetch raises WaveformReady with no waveform added.
 */
using R1Sdk.Device;
using R1Sdk.Helpers;
using Seldanor.View.Domain.Session;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Seldanor.View.Domain.InstrumentCommunication.R1
{
    internal class R1Waveform
    {
        /// <summary>
        /// Set once a rate value arrives without a number and never cleared, so all later live
        /// samples on this instance are ignored.
        /// </summary>
        private bool hasError;
        private List<float> liveWaveform = new List<float>();
        private string lastUnit = string.Empty;
        private int remainingFetchSeconds;
        private IMeasurement measurementFetching;
        private readonly int initialDelayForFetchingWaveformPartInMs;
        private readonly int delayBetweenFetchingWaveformPartsInMs;

        public event Action<R1Waveform, R1Measurement> WaveformReady;

        public R1Waveform(int initialDelayForFetchingWaveformPartInMs, int delayBetweenFetchingWaveformPartsInMs)
        {
            this.initialDelayForFetchingWaveformPartInMs = initialDelayForFetchingWaveformPartInMs;
            this.delayBetweenFetchingWaveformPartsInMs = delayBetweenFetchingWaveformPartsInMs;
        }

        public int RemainingFetchSeconds => remainingFetchSeconds;

        public IMeasurement MeasurementFetching
        {
            get
            {
                if (measurementFetching == null)
                    return null;

                if (!measurementFetching.IsFetchingWaveform)
                    return null;

                return measurementFetching;
            }
        }

        public void AddNewSample(R1Measurement measurement)
        {
            if (hasError)
                return;

            foreach (MeasurementValue value in measurement.UnscaledValues)
            {
                if (!R1MeasurementParser.IsR1Rate(value.Key))
                    continue;

                // A unit change discards the buffer, so a waveform never mixes samples recorded in
                // different units.
                if(value.Unit != lastUnit)
                {
                    lastUnit = value.Unit;
                    liveWaveform = new List<float>();
                }

                if (value.Value == null)
                {
                    hasError = true;
                    break;
                }

                // A Completed sample replaces the last buffered value instead of adding a point,
                // so the final reading does not lengthen the waveform.
                if (measurement.Type == MeasurementType.Completed && liveWaveform.Count > 0)
                    liveWaveform[liveWaveform.Count - 1] = measurement.WaveFormSample;
                else
                    liveWaveform.Add(measurement.WaveFormSample);

                // Only the first rate value of each sample is used.
                break;
            }
        }

        public void Finish(R1Measurement measurement, R1Device device)
        {
            remainingFetchSeconds = 2;

            // When there are enough live samples, the newest Duration of them are kept; for
            // example, Duration 10 with 12 buffered gives GetRange(2, 10).
            if (measurement.Duration <= liveWaveform.Count)
            {
                liveWaveform = liveWaveform.GetRange(liveWaveform.Count - (int)measurement.Duration, (int)measurement.Duration);
                measurement.Waveforms.Clear();
                SetWaveform(measurement, liveWaveform);
                return;
            }

            // Otherwise the first five live samples are dropped, and the rest are kept to fill the
            // tail after the fetched history.
            liveWaveform = liveWaveform.Count > 5 ? liveWaveform.GetRange(5, liveWaveform.Count - 5) : new List<float>();
            measurement.IsFetchingWaveform = true;
            StartFetchingMissingWaveformFromInstrument(device, measurement, liveWaveform);
        }

        private void SetWaveform(R1Measurement measurement, List<float> newWaveform)
        {
            MeasurementValue unscaledValue = measurement.UnscaledValues.FirstOrDefault(x => R1MeasurementParser.IsR1Rate(x.Key));
            MeasurementValue scaledValue = measurement.ScaledValues.FirstOrDefault(x => R1MeasurementParser.IsR1Rate(x.Key));

            // Without a rate value in both lists, nothing is added and WaveformReady is not
            // raised.
            if (unscaledValue == null || scaledValue == null)
                return;

            // X values run from 1 to Duration.
            float[] xSamples = new float[measurement.Duration];
            for (int i = 0; i < measurement.Duration; i++)
                xSamples[i] = i + 1;

            int decimals = scaledValue.Digits ?? 3;

            measurement.Waveforms.Add(new Waveform(unscaledValue.Unit, unscaledValue.Key, unscaledValue.Label, 1, xSamples, newWaveform.ToArray(), decimals, 0, null));
            remainingFetchSeconds = 0;

            WaveformReady?.Invoke(this, measurement);
        }

        private void StartFetchingMissingWaveformFromInstrument(R1Device device, R1Measurement measurement, List<float> initialWaveform)
        {
            Task.Run(() => FetchMissingWaveformFromInstrument(device, measurement, initialWaveform));
        }

        private void FetchMissingWaveformFromInstrument(R1Device device, R1Measurement measurement, List<float> initialWaveform)
        {
            measurementFetching = measurement;
            int count = 60;
            bool fetchingWaveformFailed = false;

            // Finish only reaches this path when Duration exceeds the live count, so this unsigned
            // subtraction stays positive.
            uint missingCount = measurement.Duration - (uint)initialWaveform.Count;

            List<float> waveformHistory = new List<float>();

            if(initialDelayForFetchingWaveformPartInMs > 0)
                System.Threading.Thread.Sleep(initialDelayForFetchingWaveformPartInMs);

            while (waveformHistory.Count < missingCount)
            {
                if (delayBetweenFetchingWaveformPartsInMs > 0)
                    System.Threading.Thread.Sleep(delayBetweenFetchingWaveformPartsInMs);

                // Estimates from the parts still to read at the last part size; for example, 600
                // missing with 60 per part gives 10 parts, times 0.04 is 0.4, truncated to 0, plus
                // 1 gives 1.
                remainingFetchSeconds = (int)(((missingCount - waveformHistory.Count) / (double)count) * 0.04) + 1;
                List<float> range = null;
                try
                {
                    // Each read asks for the part starting at the number of samples already
                    // collected. An exception is swallowed and treated like an empty part, which
                    // ends the loop as a failure.
                    range = device.ReadHistoryWaveformPart(UniqueIdHelper.ParseIdToSessionOrMeasurementNrInInstrument(measurement.Id), (uint)waveformHistory.Count);
                }
                catch (Exception) { }

                if (range == null || range.Count == 0)
                {
                    fetchingWaveformFailed = true;
                    break;
                }

                count = range.Count;
                waveformHistory.AddRange(range);
            }

            if (!fetchingWaveformFailed)
            {
                // The remaining gap is filled from the newest live samples; for example, Duration
                // 100 with 30 live and 80 fetched takes the last 20 live samples, starting at
                // index 10.
                int liveSampleCount = (int)(measurement.Duration - waveformHistory.Count);
                int start = initialWaveform.Count - liveSampleCount;
                waveformHistory.AddRange(initialWaveform.GetRange(start, liveSampleCount));
            }

            // Cleared before the event is raised, so MeasurementFetching already returns null to
            // handlers.
            measurement.IsFetchingWaveform = false;
            measurementFetching = null;

            if (fetchingWaveformFailed)
            {
                WaveformReady?.Invoke(this, measurement);
                return;
            }

            SetWaveform(measurement, waveformHistory);
        }
    }
}
