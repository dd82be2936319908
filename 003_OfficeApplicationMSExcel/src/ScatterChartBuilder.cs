/*
 * Builds Excel scatter charts through Office interop from column ranges carried in
 * ChartBuilderData items. CreateChart adds a worksheet and builds one hidden chart sheet per value
 * column, each plotted against the first timeline column. It then moves every chart onto that
 * worksheet, stacked downward. CreateScatterChart instead plots pairs of value columns on primary
 * and secondary value axes, using the private helpers to add the sheet, create an emptied scatter
 * chart, set the title and stack the charts at fixed offsets. Both methods need at least one
 * timeline entry and use sheetName both to name the new sheet and to target Location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Excel = Microsoft.Office.Interop.Excel;

namespace OfficeApplication.MSExcel
{
    /// <summary>
    /// This class is scatter chart builder
    /// </summary>
    public class ScatterChartBuilder : IChartBuilder
    {
        /// <summary>
        /// CreateChart method for separate worksheet
        /// </summary>
        /// <typeparam name="T">Generic value</typeparam>
        /// <param name="worksheet">Instance of WokrsheetWrapper</param>
        /// <param name="timeLine">The list of Timestamps</param>
        /// <param name="valueAxisData">The value axis data</param>
        /// <param name="sheetName">The new worksheet name</param>
        /// <param name="chartTitle">The chart title</param>
        public void CreateChart<T>(
            WorksheetWrapper worksheet,
            IList<ChartBuilderData<T>> timeLine,
            IList<ChartBuilderData<T>> valueAxisData,
            string sheetName,
            string chartTitle)
        {
            // With every argument Missing, Worksheets.Add places the new sheet before the active
            // sheet of the workbook that owns the wrapped worksheet.
            Excel._Worksheet newWorksheet = (Excel._Worksheet)((Excel.Workbook)worksheet.Worksheet.Parent).Worksheets.Add(
                Missing.Value, Missing.Value, Missing.Value, Missing.Value);

            newWorksheet.Name = sheetName;
            // The wrapper is told that the workbook's sheet set changed after adding and renaming
            // the sheet.
            worksheet.Parent.DetectWorksheetChanges();

            List<Excel._Chart> charts = new List<Excel._Chart>();

            foreach (ChartBuilderData<T> data in valueAxisData)
            {
                // Each value column gets its own chart sheet, kept very hidden while it is built
                // so only the final embedded charts are seen.
                Excel._Chart newChart = (Excel._Chart)((Excel.Workbook)worksheet.Worksheet.Parent).Charts.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value);
                newChart.Visible = Excel.XlSheetVisibility.xlSheetVeryHidden;
                charts.Add(newChart);

                newWorksheet.Activate();
                newChart.Visible = Excel.XlSheetVisibility.xlSheetVeryHidden;

                Excel.SeriesCollection chartSeriesCollection = (Excel.SeriesCollection)newChart.SeriesCollection(Type.Missing);

                // Any series the new chart already holds are removed, so it plots only the one
                // series added below.
                foreach (Excel.Series series in chartSeriesCollection)
                {
                       series.Delete();
                }

                Excel.Series newSeries = chartSeriesCollection.NewSeries();
                newSeries.Name = data.ColumnHeader;
                newSeries.Values = data.DataColumnRange;
                // Every chart uses the first timeline entry as its x values; an empty timeLine
                // list throws here.
                newSeries.XValues = timeLine[0].DataColumnRange;
                newSeries.Smooth = false;

                newChart.ChartType = Excel.XlChartType.xlXYScatterSmoothNoMarkers;
                newChart.PlotBy = Excel.XlRowCol.xlColumns;

                newChart.HasTitle = true;
                newChart.ChartTitle.Text = data.ColumnHeader;
                newChart.HasLegend = true;

                var chartTitleSplitString = chartTitle.Split(' ');
                // The chart name is the header text before any '[' plus the last word of
                // chartTitle; for example "Pressure [bar]" and "Run data 12" give "Pressure 12".
                newChart.Name = data.ColumnHeader.Split('[')[0].Trim() + " " + chartTitleSplitString[chartTitleSplitString.Length - 1];

                Excel.Axis xAxis = (Excel.Axis)newChart.Axes(Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlPrimary);
                xAxis.HasTitle = true;
                xAxis.AxisTitle.Text = timeLine[0].ColumnHeader;

                Excel.Axis yAxis = (Excel.Axis)newChart.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary);
                yAxis.HasTitle = true;
                yAxis.AxisTitle.Text = data.ColumnHeader;
                // The value axis always starts at zero instead of Excel's automatic minimum.
                yAxis.MinimumScaleIsAuto = false;
                yAxis.MinimumScale = 0;
            }

            // Layout starts one column width plus the first chart's border weight from the left;
            // an empty valueAxisData leaves charts empty and charts[0] throws.
            double left = (double)newWorksheet.Columns.ColumnWidth + Convert.ToDouble(charts[0].ChartArea.Border.Weight.ToString());
            // The first chart sits one row height below the top of the first row.
            double top = (double)newWorksheet.Rows.Top + (double)newWorksheet.Rows.RowHeight;

            foreach (Excel._Chart ch in charts)
            {
                // The charts move to the new sheet named by sheetName.
                var chart = ch.Location(Excel.XlChartLocation.xlLocationAutomatic, sheetName);
                chart.ChartArea.Left = left;
                chart.ChartArea.Top = top;
                // Each chart goes below the previous one with a one-row gap; with row height 15
                // and chart height 200, tops run 30, 245, 460.
                top = top + (chart.ChartArea.Height + (double)newWorksheet.Rows.RowHeight);
            }

            newWorksheet.Activate();
            // The sheet set changed again because Location removed the chart sheets, so the
            // wrapper is notified once more.
            worksheet.Parent.DetectWorksheetChanges();
        }

        /// <summary>
        /// CreateScatterChart method
        /// </summary>
        /// <typeparam name="T">Generic value</typeparam>
        /// <param name="workbookWrapper">Instance of WorkbookWrapper</param>
        /// <param name="times">The list if Timestamps data</param>
        /// <param name="values">The list of values values</param>
        /// <param name="sheetName">The new worksheet name</param>
        /// <param name="title">The workbook title</param>
        public void CreateScatterChart<T>(
            WorkbookWrapper workbookWrapper,
            IList<ChartBuilderData<T>> times,
            IList<ChartBuilderData<T>> values,
            string sheetName,
            string title)
        {
            // Timestamps serie are used for all charts.
            string xSource = times[ 0 ].ColumnHeader;
            // Every chart in this method shares the first times entry as its x values.
            Excel.Range timesData = times[ 0 ].DataColumnRange;
            int chart_counter = 0;
            Excel.Workbook book = workbookWrapper.Workbook;
            Excel._Worksheet destination = AddNewSheet(workbookWrapper, sheetName);
            // max is the index of the last value column, but at least 1; with three columns it is
            // 2, giving the pairs (0,2), (0,1) and (1,2), one chart each.
            int max = Math.Max(1, values.Count - 1);

            for (int firstColumn = 0; firstColumn < max; firstColumn++)
            {
                for (int secondColumn = max; secondColumn > firstColumn; secondColumn--)
                {
                    Excel._Chart chart = AddNewChart(book);
                    SetChartTitle(chart, title);

                    // With a single value column only one series is added, so the index secondColumn,
                    // which would be out of range, is never read.
                    for (int seriesIndex = 0; seriesIndex < Math.Min(2, values.Count); seriesIndex++)
                    {
                        // Series 0 plots the lower column of the pair and series 1 the higher, so
                        // each chart compares two distinct columns.
                        int columnIndex = seriesIndex == 0 ? firstColumn : secondColumn;

                        ChartBuilderData<T> data = values[ columnIndex ];
                        string yAxisName = data.ColumnHeader;
                        // The first series uses the primary value axis and the second the
                        // secondary one, so columns with different ranges each get their own
                        // scale.
                        Excel.XlAxisGroup group = seriesIndex == 0 ? Excel.XlAxisGroup.xlPrimary : Excel.XlAxisGroup.xlSecondary;

                        Excel.Series newSeries = ((Excel.SeriesCollection)chart.SeriesCollection(Type.Missing)).NewSeries();
                        newSeries.AxisGroup = group;

                        Excel.Axis xAxis = (Excel.Axis)chart.Axes(Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlPrimary);
                        xAxis.HasTitle = true;
                        xAxis.AxisTitle.Text = xSource;

                        Excel.Axis yAxis = (Excel.Axis)chart.Axes(Excel.XlAxisType.xlValue, group);
                        yAxis.HasTitle = true;
                        yAxis.AxisTitle.Text = yAxisName;

                        // The zero minimum is applied only when T's values are a float array with
                        // no negative entries; any other value type keeps Excel's automatic
                        // minimum.
                        float[] flt = (object)data.Values as float[];
                        if (flt != null)
                        { 
                            if (flt.All(v => v >= 0))
                            {
                                yAxis.MinimumScaleIsAuto = false;
                                yAxis.MinimumScale = 0;
                            }
                        }

                        newSeries.Name = yAxisName;
                        newSeries.Values = data.DataColumnRange;
                        newSeries.XValues = timesData;
                        newSeries.Smooth = false;

                        chart.Name = firstColumn.ToString();

                    }

                    // Location embeds the chart on the destination sheet and returns the embedded
                    // chart, which is then stacked using a running counter.
                    RelocateChart(chart.Location(Excel.XlChartLocation.xlLocationAutomatic, sheetName), chart_counter++);
                    destination.Activate();
                }
            }
        }

        /// <summary>
        /// Sets the title through ChartWizard's title argument; any failure is written to the
        /// console and the chart is kept untitled.
        /// </summary>
        private static void SetChartTitle(Excel._Chart chart, string title)
        {
            try
            {
                chart.ChartWizard(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, title, Type.Missing, Type.Missing, Type.Missing);
            }
            catch (Exception ex)
            {
                Console.WriteLine("chart title not supported by this version of Excel" + ex);
            }
        }

        /// <summary>
        /// Adds a worksheet through the wrapper's workbook, renames it to title and notifies the
        /// wrapper before returning it.
        /// </summary>
        private static Excel._Worksheet AddNewSheet(WorkbookWrapper workbook, string title)
        {
            Excel.Sheets sheets = workbook.Workbook.Worksheets;
            Excel._Worksheet ws = (Excel._Worksheet)sheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            ws.Name = title;
            workbook.DetectWorksheetChanges();
            return ws;
        }

        /// <summary>
        /// Creates a chart sheet, empties it and sets it to a smooth line scatter type with a
        /// legend, ready for series to be added.
        /// </summary>
        private static Excel._Chart AddNewChart(Excel._Workbook workbook)
        {
            Excel._Chart chart = (Excel._Chart)workbook.Charts.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            ClearSeries(chart);
            chart.HasLegend = true;
            chart.ChartType = Excel.XlChartType.xlXYScatterSmoothNoMarkers;
            return chart;
        }

        private static void ClearSeries(Excel._Chart chart)
        {
            Excel.SeriesCollection scc = (Excel.SeriesCollection)chart.SeriesCollection(Type.Missing);
            // An empty collection needs no deletion, so the method returns at once.
            if (scc.Count == 0)
            {
                return;
            }

            foreach (Excel.Series serie in scc)
            {
                serie.Delete();
            }
        }

        /// <summary>
        /// Stacks embedded charts in one column 10 points from the left, each one chart height plus
        /// 15 points below the previous; errors are logged rather than thrown.
        /// </summary>
        private static void RelocateChart(Excel._Chart chart, int index)
        {
            try
            {
                chart.ChartArea.Left = 10;

                double chart_area_height = chart.ChartArea.Height;
                const double chartGap = 15;
                // For a chart height of 250 and index 2, the offset is 2 × 265 = 530, so Top
                // becomes 540.
                double new_top = index * (chart_area_height + chartGap);
                chart.ChartArea.Top = 10 + new_top;
            }
            catch (Exception ex)
            {
                Console.WriteLine("chart relocation not supported by this version of Excel" + ex);
            }
        }
    }
}
