/*
 * Defines two records for a measurement. MeasurementItem holds one named, keyed result with a
 * scaled and an unscaled MeasurementValue and an optional waveform. Measurement holds the id,
 * type, time, error code, session id and start, items, temperature, lid type, index, duration,
 * waveform sample and Cf fields.
 */
using System;
using R1Sdk.Resources;
using System.Collections.Generic;

namespace R1Sdk.Models
{
    public class MeasurementItem
    {
        public string Name { get; }
        public string Key { get; }
        public MeasurementValue ScaledValue { get; }
        public MeasurementValue UnscaledValue { get; }
        /// <summary>
        /// This is the only settable property and defaults to null, so readers must allow for items
        /// without a waveform.
        /// </summary>
        public float[] Waveform { get; set; }

        public MeasurementItem(string name, string key, MeasurementValue scaledValue, MeasurementValue unscaledValue, float[] waveform=null)
        {
            this.Name = name;
            this.Key = key;
            this.ScaledValue = scaledValue;
            this.UnscaledValue = unscaledValue;
            this.Waveform = waveform;
        }
    }

    public class Measurement
    {
        public string Id { get; }
        public MeasurementType Type { get; }
        public DateTime Time { get; }
        public byte ErrorCode { get; }
        /// <summary>
        /// Recomputed on each read through ErrorStrings.Error, which looks up the resource for this
        /// code in Culture. If that lookup fails or finds nothing, it falls back to the generic
        /// formatted message.
        /// </summary>
        public string ErrorString => ErrorStrings.Error(this.ErrorCode);
        public string SessionId { get; }
        public DateTime SessionStartTime { get; }
        /// <summary>
        /// The sequence is stored as given, without copying; a lazy sequence is re-run on each
        /// enumeration.
        /// </summary>
        public IEnumerable<MeasurementItem> Items { get; }
        public float NtcTemperature { get; }
        public LidType LidType { get; }
        public uint MeasurementIndex { get; }
        public uint Duration { get; }
        public float WaveFormSample { get; }
        public bool CfEnabled { get; }
        public byte GmCfPercent { get; }
        public byte SsCfPercent { get; }
        /// <summary>
        /// Null means no adjustment time was given; the other Cf fields are plain values with no
        /// such marker.
        /// </summary>
        public DateTime? CfAdjTime { get; }


        /// <summary>
        /// All sixteen arguments are stored as passed, with no checks. Several share types such as
        /// byte, uint and DateTime, so argument order must be kept.
        /// </summary>
        public Measurement(string id, MeasurementType type, DateTime time, byte errorCode, string sessionId, DateTime sessionStartTime,
            IEnumerable<MeasurementItem> items, float ntcTemperature, LidType lidType, uint measurementIndex,
            uint duration, float waveFormSample, bool cfEnabled, byte gmCfPercent, byte ssCfPercent, DateTime? cfAdjTime)
        {
            this.Id = id;
            this.Type = type;
            this.Time = time;
            this.ErrorCode = errorCode;
            this.SessionId = sessionId;
            this.SessionStartTime = sessionStartTime;
            this.Items = items;
            this.NtcTemperature = ntcTemperature;
            this.LidType = lidType;
            this.MeasurementIndex = measurementIndex;
            this.Duration = duration;
            this.WaveFormSample = waveFormSample;
            this.CfEnabled = cfEnabled;
            this.GmCfPercent = gmCfPercent;
            this.SsCfPercent = ssCfPercent;
            this.CfAdjTime = cfAdjTime;
        }
    }
}
