/*
 * Extends a chart data series with a parameter key and a sample rate. Equality and hashing combine
 * the key with the base series.
 */
using System;
using System.Collections.Generic;
using Visiblox.Charts;

namespace Seldanor.View.GUI.Views.Chart
{
    public class DataSeriesWithKey<TX, TY> : DataSeries<TX,TY> where TX : IComparable where TY : IComparable
    {
        public String ParameterKey { get; set; }

        public float SampleRate { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as DataSeriesWithKey<TX,TY>);
        }
        
        public bool Equals(DataSeriesWithKey<TX, TY> other)
        {
            // SampleRate is not compared, so two series that differ only in rate are equal.
            return (other != null) && (ParameterKey == other.ParameterKey) && base.Equals(other);
        }

        public override int GetHashCode()
        {
            // A null key hashes to 0 through the default comparer, and the unchecked sum wraps on
            // overflow.
            return 990326508 + EqualityComparer<string>.Default.GetHashCode(ParameterKey) + base.GetHashCode();
        }
    }
}
