/*
 * Represents one labelled measurement reading with a unit, an optional value and precision, an
 * error pair and optional metadata. Equality compares label, unit, value, key and error. It also
 * compares metadata when either side has it. The hash uses a subset of those fields, so equal
 * values hash alike. The other members format the value and the error for display, or test whether
 * the value's key occurs in a pipe-separated layout key.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Seldanor.View.Domain.Session
{
    public sealed class MeasurementValue
    {
        public override bool Equals(object obj)
        {
            MeasurementValue other = obj as MeasurementValue;            
            if (other == null)            
                return false;
            // A null Metadata is equal only to another null Metadata. When both sides are null the
            // values are equal only if label, unit, value, key and error also match.
            if(other.Metadata != null && this.Metadata == null)
                return false;
            if (this.Metadata != null && other.Metadata == null)
                return false;
            if(this.Metadata == null && other.Metadata == null)
                return other.Label == Label && other.Unit == Unit &&
                    other.Value.Equals(Value) && other.Key == Key && other.Error.Key == Error.Key && other.Error.Value == Error.Value;
            if (other.Metadata != null && this.Metadata != null && !other.Metadata.Equals(this.Metadata))
                return false;
            // Here both sides carry Metadata that is equal, so the remaining fields decide.
            // Digits and IsEmpty are not part of equality.
            if (other.Label == Label && other.Unit == Unit &&
                other.Value.Equals(Value) && other.Key == Key && other.Error.Key == Error.Key && other.Error.Value == Error.Value)
                    return true;  
            return false;
        }

        public string Unit { get; set; }
        public string Label { get; set; }
        public string Key { get; set; }
        public decimal? Value { get; set; }
        public int? Digits { get; set; }
        public KeyValuePair<string,string> Error { get; set; }
        public Metadata Metadata { get; set; }
        /// <summary>
        /// Kept out of XML serialization and not compared in Equals.
        /// </summary>
        [XmlIgnore]
        public bool IsEmpty { get; set; }

        public MeasurementValue(string label, string key, string unit, decimal? value, int? digits = null, KeyValuePair<string, string> error = default(KeyValuePair<string, string>), Metadata metadata = null, bool isEmpty = false)
        {
            Unit = unit;
            Label = label;
            Key = key;
            Value = value;
            Digits = digits;
            Error = error;
            Metadata = metadata;
            IsEmpty = isEmpty;
        }

        /// <summary>
        /// Matches when the whole layout key equals Key or when any '|'-separated segment does. For
        /// "temp|hum", a Key of "hum" matches but "te" does not. A null layout key never matches.
        /// </summary>
        public bool IsBelongingToPanelLayoutKey(string panelLayoutKey)
        {
            if (panelLayoutKey == null)
                return false;

            if (panelLayoutKey == this.Key)
                return true;

            var split = panelLayoutKey.Split('|');
            foreach(var key in split)
            {
                if (key == this.Key)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Error and Metadata are left out, which keeps the hash consistent with Equals, since
        /// every hashed field is also compared there.
        /// </summary>
        public override int GetHashCode()
        {
            return Unit.GetHashCode() ^ Label.GetHashCode() ^ Value.GetHashCode() ^ Key.GetHashCode();
        }

        /// <summary>
        /// Value and unit are joined with no separator in the current culture's number format, so
        /// 1.5 and "mm" give "1.5mm" under an invariant-style culture. A null Value yields only the
        /// unit.
        /// </summary>
        public string DisplayInGrid()
        {
            return $"{Value}{Unit}";
        }

        /// <summary>
        /// Uses whichever of Error's key and value are non-empty and joins both as "key: value".
        /// The default pair gives an empty string.
        /// </summary>
        public string ErrorText
        {
            get 
            {
                if (string.IsNullOrEmpty(Error.Key) && string.IsNullOrEmpty(Error.Value))
                    return string.Empty;

                if (string.IsNullOrEmpty(Error.Key))
                    return Error.Value;

                if (string.IsNullOrEmpty(Error.Value))
                    return Error.Key;

                return Error.Key + ": " + Error.Value;
            }
        }
    }
}
