using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using JetBrains.Annotations;
using Seldanor.View.GUI.Dialogs;
using Seldanor.View.GUI.Utilities;
using Seldanor.View.GUI.ViewModels;
using Seldanor.View.Language;

namespace Seldanor.View.GUI.Views.Chart
{
	/// <summary>
	/// Used to manage the dialog with data between the two cursors
	/// </summary>
	public class SelectionDataPresenter
	{
		#region Fields

		private const double lowestValue = 0.0001; // used to create meaningful values for significant digits

		// used to create meaningful values for significant digits for integrated values
		private const double lowestSumValue = 0.0000001;

		// used to name the parts in the value string
		private const string hour = "h";
		private const string minute = "min";
		private const string second = "s";
		private const string mA = "[mA]";
		private const string mAs = "mAs";

		private static readonly string lf = Environment.NewLine;
		private Annotation annotation;
		private readonly ChartControl chart;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectionDataPresenter"/> class.
		/// </summary>
		/// <param name="chart">The chart with data.</param>
		/// <exception cref="ArgumentNullException">If <paramref name="chart"/> is <c>null</c>.</exception>
		public SelectionDataPresenter(ChartControl chart)
		{
			if (chart == null)
				throw new ArgumentNullException("chart");

			this.chart = chart;
		}

		/// <summary>
		/// Shows the data between the cursors as a dialog.
		/// </summary>
		/// <param name="selectionResults">The results to show.</param>
		public void ShowSelectionData(SelectionResults selectionResults)
		{
			string textToShow = GetContentInfo(selectionResults);
			var contentViewModel = new AnnotationViewModel { ContentText = textToShow };

			annotation = new Annotation(chart, Application.Current.MainWindow, MousePointAtSelectionStart)
			{
				DataContext = contentViewModel
			};

			annotation.Show();
		}

		/// <summary>
		/// The time block comes first and is followed by one line break, so with no metadata the
		/// dose text starts on the second line.
		/// </summary>
		private string GetContentInfo([NotNull] SelectionResults results)
		{
			string timeInfo = GetTimeInfo(results);
			string doseInfo = results.Results.Count == 0
				? Strings.ChartControl_No_values_selected_
				: GetDoseInfo(results.Results);

			return timeInfo + lf +
			       doseInfo;
		}

		private static string GetTimeInfo([NotNull] SelectionResults results)
		{
			SelectionMetadata metadata = results.MetaData;
			if (metadata == null)
				return string.Empty;

			// The time label is taken from the first result only, so every result in one selection
			// is assumed to share that time axis.
			string timeUnit = GetTimeUnit(results);
			string duration = GetDuration(metadata);
			string startTime = GetStartTime(metadata);
			string stopTime = GetStopTime(metadata);

			return timeUnit + lf +
			       duration + lf +
			       startTime + lf +
			       stopTime + lf;
		}

		private static string GetTimeUnit([NotNull] SelectionResults results)
		{
			if (results.Results.Count < 1)
				return string.Empty;

			return ChartUtilities.GetTimeLabel(results.Results[0].ParameterKey);
		}

		private static string GetDuration([NotNull] SelectionMetadata metadata)
		{
			decimal duration = Math.Round(metadata.Duration, 1);
			return GetPair(Strings.ChartSelection_Duration, duration);
		}

		private static string GetStartTime([NotNull] SelectionMetadata metadata)
		{
			decimal start = Math.Round(metadata.StartTime, 1);
			return GetPair(Strings.ChartSelection_StartTime, start);
		}

		private static string GetStopTime([NotNull] SelectionMetadata metadata)
		{
			decimal stop = Math.Round(metadata.StopTime, 1);
			return GetPair(Strings.ChartSelection_StopTime, stop);
		}

		private string GetDoseInfo([NotNull] IList<SelectionResult> results)
		{
			int numberOfResults = results.Count;

			var sb = new StringBuilder(string.Empty);
			for (int i = 0; i < numberOfResults; i++)
			{
				SelectionResult result = results[i];
				sb.Append(GetDoseInfo(result));

				// Results are separated by a blank line; the check stops the loop before a
				// trailing separator is appended after the last result.
				if (i == numberOfResults - 1)
				{
					//Last one added, no need for separator
					break;
				}
				sb.Append(lf + lf);
			}
			return sb.ToString();
		}

		private string GetDoseInfo([NotNull] SelectionResult result)
		{
			int significantDigits = GetSignificantDigits(result.Name);
			string doseTitle = result.Name;
			string dosePeaks = GetDosePeaks(result, significantDigits);
			object totalDose = GetTotalDose(result, significantDigits);

			return doseTitle + lf +
			       dosePeaks + lf +
			       totalDose;
		}

		/// <summary>
		/// Looks up the digit count by the signal name, which also carries the unit. A missing
		/// entry falls back to one significant digit.
		/// </summary>
		private int GetSignificantDigits(string perTimeUnit)
		{
			int significantDigits;

			// The chart's DataContext must be a ChartViewModel at this point, otherwise the cast
			// throws.
			Dictionary<string, int> digitsDictionary = ((ChartViewModel)chart.DataContext).SignificantDigits;
			if (!digitsDictionary.TryGetValue(perTimeUnit, out significantDigits))
			{
				// use this as default value in case no significant digits are calculated
				significantDigits = 1;
			}
			return significantDigits;
		}

		private static string GetDosePeaks([NotNull] SelectionResult result, int significantDigits)
		{
			string min = GetDoseMin(result, significantDigits);
			string max = GetDoseMax(result, significantDigits);
			string avg = GetDoseAvg(result, significantDigits);

			return min + lf + max + lf + avg;
		}

		private static string GetDoseMin([NotNull] SelectionResult result, int significantDigits)
		{
			decimal min = result.Min.DecimalWithSignificantDigitsLe(significantDigits, lowestValue);
			return GetPair(Strings.ChartSelection_Min, min);
		}

		private static string GetDoseMax([NotNull] SelectionResult result, int significantDigits)
		{
			decimal max = result.Max.DecimalWithSignificantDigitsLe(significantDigits, lowestValue);
			return GetPair(Strings.ChartSelection_Max, max);
		}

		private static string GetDoseAvg([NotNull] SelectionResult result, int significantDigits)
		{
			decimal avg = result.Average.DecimalWithSignificantDigitsLe(significantDigits, lowestValue);
			return GetPair(Strings.ChartSelection_Average, avg);
		}

		/// <summary>
		/// Returns an empty string when no dose unit can be derived from the rate unit, so the
		/// caller's text then ends in a bare line break.
		/// </summary>
		private static object GetTotalDose([NotNull] SelectionResult result, int significantDigits)
		{
			string timeUnit;
			string doseUnit = GetDoseUnitFromDoseRateUnit(result.Name, out timeUnit);

			if (string.IsNullOrEmpty(doseUnit))
				return string.Empty;

			return GetTotalDose(result, significantDigits, timeUnit) + " " + doseUnit;
		}

		/// <summary>
		/// The area is integrated against seconds, so it is divided to match the rate's time unit:
		/// an area of 7200 for a rate per hour gives 2.
		/// </summary>
		private static object GetTotalDose([NotNull] SelectionResult result, int significantDigits, string timeUnit)
		{
			double area = result.Area;
			if (timeUnit == minute)
				area = area/60;
			if (timeUnit == hour)
				area = area/3600;

			// Sums use a smaller floor than min, max and average, so small totals keep more
			// digits.
			decimal sum = area.DecimalWithSignificantDigitsLe(significantDigits, lowestSumValue);

			return GetPair(Strings.ChartSelection_Sum, sum);
		}

		private static string GetPair(string label, object value)
		{
			return string.Format(CultureInfo.CurrentCulture, "{0}\t{1}", label, value);
		}

		/// <summary>
		/// The time unit defaults to seconds, and the milliampere case returns before any parsing.
		/// With that default the sum is in mAs with no division.
		/// </summary>
		private static string GetDoseUnitFromDoseRateUnit(string perTimeUnit, out string timeUnit)
		{
			timeUnit = second; // use this as fallback
			if (perTimeUnit.Contains(mA))
				return mAs;
			if (!IsValidTimeUnit(perTimeUnit))
				return string.Empty;

			// The unit is expected as one bracket group; with spaces removed, e.g. "Dose [uSv/h]" splits into "Dose"
			// and "uSv/h]", which gives "uSv" and "h". A second '[' gives more than two parts and
			// no sum.
			string[] parts = perTimeUnit.Replace(" ", string.Empty).Split('[');
			if (NotPair(parts))
				return string.Empty;

			timeUnit = GetTimeUnit(parts[1]);

			// Count rates integrate to counts rather than to a prefix before a slash, so they are
			// handled before the substring below.
			if (parts[1].StartsWith("cp"))
				return "Counts";

			return parts[1].Substring(0, parts[1].LastIndexOf('/'));
		}

		private static bool IsValidTimeUnit(string perTimeUnit)
		{
			// Spaces are removed so "[ cps ]" or "/ h]" still match.
			string doseRateUnit = perTimeUnit.Replace(" ", string.Empty);
			if (doseRateUnit.Contains("[cps]") || doseRateUnit.Contains("[cpm]"))
				return true;
			bool isValidUnit = doseRateUnit.EndsWith("/h]") ||
			                   doseRateUnit.EndsWith("/min]") ||
			                   doseRateUnit.EndsWith("/s]");

			return isValidUnit;
		}

		private static bool NotPair(IEnumerable<string> parts)
		{
			return parts.Count() != 2;
		}

		private static string GetTimeUnit(string unitPart)
		{
			if (unitPart.StartsWith("cps")) // special case if unit is counts but dose is cps
				return second;

			if (unitPart.StartsWith("cpm")) // special case if unit is counts but dose is cpm
				return minute;

			// Keeps the text after the last '/' without the closing bracket, e.g. "uSv/min]" gives
			// "min".
			return unitPart.Substring(unitPart.LastIndexOf('/')).Replace("/", "").Replace("]", "");
		}

		/// <summary>
		/// Closes the selection data.
		/// </summary>
		public void CloseSelectionData()
		{
			// Does nothing when ShowSelectionData was never called.
			if (annotation != null)
				annotation.Close();
		}

		/// <summary>
		/// Gets or sets the starting point for the mouse. This is relative to the chart control and corresponds
		/// to the upper left corner of the selection tool.
		/// </summary>
		/// <value>
		/// The starting point for the mouse.
		/// </value>
		public Point MousePointAtSelectionStart { get; set; }
	}
}
