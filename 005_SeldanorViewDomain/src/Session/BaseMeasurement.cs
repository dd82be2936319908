/*
 * Holds one measurement's data (values, waveforms, metadata, settings and error details), fixed at
 * construction, along with four mutable flags for tagging, commenting, focus and waveform
 * fetching. Each flag raises PropertyChanged so that bound views can refresh. Values are looked up
 * by key through the indexer, which hides the value whenever the measurement carries an error. The
 * constructor assigns Tagged and Comment through their setters, so it raises events before any
 * handler can be attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Seldanor.View.Domain.Session
{
    public abstract class BaseMeasurement : IMeasurement, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the four properties that raise change notifications; all other data
        /// is exposed through get-only properties.
        /// </summary>
        private string comment;
        private bool tagged;
        private bool focused;
        private bool fetchingWaveform;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The lists and metadata objects are stored by reference as passed, so the caller can
        /// still change the contents of the lists even though the properties themselves are
        /// get-only.
        /// </summary>
        public BaseMeasurement(string id,
                               int number,
                               MeasurementType type,
                               DateTime dateTime,
                               string detectorKey,
                               string detectorName,
                               string errorName,
                               string errorValue,
                               string displayError,
                               List<MeasurementValue> scaledValues,
                               List<MeasurementValue> unscaledValues,
                               List<Waveform> waveforms,
                               Metadata metadata,
                               Metadata debugMetadata,
                               List<KeyValuePair<string, string>> settings,
                               MeasurementContext measurementContext,
                               bool tagged,
                               string comment)
        {
            Id = id;
            Number = number;
            Type = type;
            DateTime = dateTime;
            DetectorKey = detectorKey;
            DetectorName = detectorName;
            ErrorName = errorName;
            ErrorValue = errorValue;
            DisplayError = displayError;
            ScaledValues = scaledValues;
            UnscaledValues = unscaledValues;
            Waveforms = waveforms;
            Metadata = metadata;
            DebugMetadata = debugMetadata;
            Settings = settings;
            MeasurementContext = measurementContext;
            Tagged = tagged;
            Comment = comment;
        }

        public MeasurementValue this[string key]
        {
            get
            {
                // Only ScaledValues is searched, never UnscaledValues. A missing key yields null,
                // and SingleOrDefault throws if two entries share the key.
                var found = ScaledValues.SingleOrDefault(t => t.Key == key);

                if (found == null)
                    return null;

                // A measurement with an error never yields a value through this indexer; a copy
                // without the value is returned, so the stored element keeps it.
                if (HasError)
                    return new MeasurementValue(found.Label, found.Key, found.Unit, null, found.Digits, found.Error, found.Metadata, found.IsEmpty);

                return found;
            }
        }

        public bool Tagged
        {
            get { return tagged; }
            set
            {
                tagged = value;
                OnPropertyChanged(nameof(Tagged));
            }
        }

        public string Comment
        {
            get { return comment; }
            set
            {
                // Comment skips notification when the text is unchanged, whereas Tagged, IsFocused
                // and IsFetchingWaveform raise PropertyChanged on every assignment, even of the
                // same value.
                if (comment == value) return;

                comment = value;
                OnPropertyChanged(nameof(Comment));
                // HasComment is derived from Comment and has no setter of its own, so its change
                // has to be announced here.
                OnPropertyChanged(nameof(HasComment));
            }
        }

        public bool HasComment => !string.IsNullOrEmpty(Comment);

        public bool IsFetchingWaveform
        {
            get { return fetchingWaveform; }
            set
            {
                fetchingWaveform = value;
                OnPropertyChanged(nameof(IsFetchingWaveform));
            }
        }

        public bool IsFocused
        {
            get { return focused; }
            set
            {
                focused = value;
                OnPropertyChanged(nameof(IsFocused));
            }
        }

        public int Number { get; }
        public string Id { get; }
        public MeasurementType Type { get; }
        public string ErrorName { get; }
        public string ErrorValue { get; }
        public string DisplayError { get; }
        /// <summary>
        /// Either error field being non-empty counts as an error, whatever DisplayError holds. That
        /// in turn makes the indexer return copies without a value.
        /// </summary>
        public bool HasError => !string.IsNullOrEmpty(ErrorName) || !string.IsNullOrEmpty(ErrorValue);
        public DateTime DateTime { get; }
        public List<MeasurementValue> ScaledValues { get; }
        public List<MeasurementValue> UnscaledValues { get; }
        public string DetectorKey { get; }
        public string DetectorName { get; }
        public List<Waveform> Waveforms { get; }
        public Metadata Metadata { get; }
        public Metadata DebugMetadata { get; }
        public List<KeyValuePair<string, string>> Settings { get; }
        public MeasurementContext MeasurementContext { get; }

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing, which is the case for
            // the assignments made in the constructor.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            // DateTime is formatted with the current culture's default format, so this text varies
            // between machines and is only suitable for display or debugging.
            return string.Format("{0}: {1}, {2}, {3}", Number, Type, DateTime, DetectorKey);
        }
    }
}
