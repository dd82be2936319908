// Stand-in for Excel's interop assembly (Microsoft.Office.Interop.Excel): charts kept as plain
// objects (series, axes, titles, area), as chart sheets or placed on a worksheet. Nothing is drawn.
namespace Microsoft.Office.Interop.Excel
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// The members of a chart; Chart is the object itself.
    /// </summary>
    public abstract class _Chart
    {
        private readonly Workbook workbook;
        private readonly SeriesCollection series = new SeriesCollection();
        private readonly Dictionary<string, Axis> axes = new Dictionary<string, Axis>();

        internal _Chart(Workbook workbook, string name)
        {
            this.workbook = workbook;
            Name = name;
        }

        public string Name { get; set; }

        public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;

        public XlChartType ChartType { get; set; }

        public XlRowCol PlotBy { get; set; }

        public bool HasTitle { get; set; }

        public ChartTitle ChartTitle { get; } = new ChartTitle();

        public bool HasLegend { get; set; }

        public ChartArea ChartArea { get; } = new ChartArea();

        /// <summary>
        /// Without an index, all series; with a 1-based index, that series.
        /// </summary>
        public object SeriesCollection(object Index) =>
            Index == null || Index is Missing ? (object)series : series.List[System.Convert.ToInt32(Index) - 1];

        public object Axes(object Type, XlAxisGroup AxisGroup = XlAxisGroup.xlPrimary)
        {
            string key = System.Convert.ToInt32(Type) + "/" + AxisGroup;
            if (!axes.TryGetValue(key, out Axis axis))
            {
                axes[key] = axis = new Axis();
            }

            return axis;
        }

        /// <summary>
        /// Moves the chart onto the worksheet named Name, which must exist: a chart sheet is
        /// removed from the workbook, and the chart object itself is returned.
        /// </summary>
        public Chart Location(XlChartLocation Where, object Name)
        {
            if (!workbook.SheetList.OfType<_Worksheet>().Any(sheet => sheet.Name == Name as string))
            {
                throw new System.Runtime.InteropServices.COMException("Location method of Chart class failed");
            }

            workbook.SheetList.Remove(this);
            return (Chart)this;
        }

        /// <summary>
        /// The stand-in applies only the title.
        /// </summary>
        public void ChartWizard(object Source, object Gallery, object Format, object PlotBy, object CategoryLabels,
            object SeriesLabels, object HasLegend, object Title, object CategoryTitle, object ValueTitle, object ExtraTitle)
        {
            if (Title is string title)
            {
                HasTitle = true;
                ChartTitle.Text = title;
            }
        }
    }

    public class Chart : _Chart
    {
        internal Chart(Workbook workbook, string name) : base(workbook, name)
        {
        }
    }

    public class SeriesCollection : IEnumerable
    {
        internal List<Series> List { get; } = new List<Series>();

        public int Count => List.Count;

        public Series NewSeries()
        {
            var series = new Series(this);
            List.Add(series);
            return series;
        }

        /// <summary>
        /// Enumerates a copy, so series can be deleted while enumerating.
        /// </summary>
        public IEnumerator GetEnumerator() => List.ToList().GetEnumerator();
    }

    public class Series
    {
        private readonly SeriesCollection owner;

        internal Series(SeriesCollection owner)
        {
            this.owner = owner;
        }

        public string Name { get; set; }

        public object Values { get; set; }

        public object XValues { get; set; }

        public bool Smooth { get; set; }

        public XlAxisGroup AxisGroup { get; set; } = XlAxisGroup.xlPrimary;

        public void Delete() => owner.List.Remove(this);
    }

    public class Axis
    {
        public bool HasTitle { get; set; }

        public AxisTitle AxisTitle { get; } = new AxisTitle();

        public bool MinimumScaleIsAuto { get; set; } = true;

        public double MinimumScale { get; set; }
    }

    public class ChartTitle
    {
        public string Text { get; set; }
    }

    public class AxisTitle
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Position and height in points; a chart is 216 points (3 inches) high.
    /// </summary>
    public class ChartArea
    {
        public double Left { get; set; }

        public double Top { get; set; }

        public double Height { get; } = 216;

        public Border Border { get; } = new Border();
    }

    public class Border
    {
        /// <summary>
        /// Excel's thin line weight.
        /// </summary>
        public object Weight { get; set; } = 2;
    }
}
