/*
 * Accumulates data points and reduces them to one point at the last added X, with the mean Y as
 * its value and the max and min Y as band upper and lower values. Callers add samples, read
 * SampledPoints while IsValid, then clear.
 */
using System;
using System.Collections.Generic;
using Visiblox.Charts;

namespace Seldanor.View.GUI.Views.Chart
{
	public class StatisticalMeanMaxMinAlgorithm : IStatisticalAlgorithm
	{
		double max;
		double min;
		double total;
		IComparable x;

		public StatisticalMeanMaxMinAlgorithm()
		{
			ClearSample();
		}

		public void AddToSample(IDataPoint sample)
		{
			CurrentSampleSize++;

			var y = (double) sample.Y;

			max = Math.Max(max, y);
			min = Math.Min(min, y);

			total += y;
			x = sample.X;
		}

		public void ClearSample()
		{
			// These extremes let the first sample set both max and min.
			max = double.MinValue;
			min = double.MaxValue;
			total = 0;
			CurrentSampleSize = 0;
		}

		public int CurrentSampleSize { get; private set; }

		public bool IsValid
		{
			get { return CurrentSampleSize > 0; }
		}

		public int NumberOfSampledPointsPerSample
		{
			get { return 1; }
		}

		public IEnumerable<IDataPoint> SampledPoints
		{
			get
			{
				yield return
					new MultiValuedDataPoint<IComparable, double>(x, total/CurrentSampleSize,
						new Dictionary<object, double>
						{
							{BandSeries.Upper, max},
							{BandSeries.Lower, min}
						});
			}
		}
	}
}
