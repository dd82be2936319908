/*
 * Checks the Excel wrapper layer against a real Excel instance started through COM interop. The
 * first test writes two formatted cells through a worksheet wrapper, reads them back and clears
 * them. The second exports an x and a y column and checks both the written cells and the chart
 * that is built from them. The third adds a workbook and a sheet directly in Excel and checks the
 * order in which those changes, plus connect and disconnect, reach the SpreadsheetWrapper events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Interop.Excel;
using OfficeApplication.MSExcel;
using Xunit;

namespace OfficeApplicationMSExcel.Tests
{
    public class ExcelWrapperTests
    {
        [Fact]
        public void RowWrittenThroughWorksheetWrapperReadsBackAndClears()
        {
            var application = new ApplicationWrapper(new Application());
            WorksheetWrapper sheet = application.WorkbookWrappers[0].WorksheetWrappers[0];
            var start = new ExcelCell(7, 26);
            // The assertions below expect this value to be stored as the text "12.340" with the
            // number format "0.000", which has as many decimals as the literal 12.340m.
            new CellNumberFormat(start, 0, 0, 12.340m).WriteData(sheet.Worksheet, 1000);
            new CellDataFormat(start, 1, 0, "mGy").WriteData(sheet.Worksheet, 1000);

            Range row = sheet.Worksheet.Range[new ExcelArea(start, new ExcelCell(7, 27)).Name];
            // Value2 of a multi-cell range is an object[,], and Cast flattens it row by row, so
            // the written cells are compared in order.
            Assert.Equal(new object[] { "12.340", "mGy" }, ((object[,])row.Value2).Cast<object>());
            Assert.Equal("0.000", sheet.GetRange(start).NumberFormat);
            Assert.True(application.ContainsDataCells(row));

            // Clearing the same two cells must also make ContainsDataCells false for the range
            // read earlier.
            sheet.ClearAreaContent(start, new ExcelCell(7, 27));
            Assert.False(application.ContainsDataCells(row));
            Assert.Null(sheet.GetRange(start).Value2);
        }

        [Fact]
        public void ExportDataAndGraphWritesColumnsAndBuildsChartSheetWithSeries()
        {
            var spreadsheet = new SpreadsheetWrapper();
            // Refresh fills ApplicationWrappers, and Single() requires exactly one connected Excel
            // application.
            spreadsheet.Refresh();
            WorkbookWrapper workbook = spreadsheet.ApplicationWrappers.Single().WorkbookWrappers[0];
            WorksheetWrapper sheet = workbook.WorksheetWrappers[0];
            var time = new ChartBuilderData<float>(sheet, "Time [s]", 2, 2, new[] { 0f, 0.5f, 1f });
            var dose = new ChartBuilderData<float>(sheet, "Dose [Gy]", 2, 3, new[] { 1f, 2f, 3f });
            var added = new List<object>();
            // NewSheet passes every new sheet object to the list, so the chart created during
            // export can be caught even though the Charts count checked at the end is 0.
            workbook.Workbook.NewSheet += added.Add;

            spreadsheet.ExportDataAndGraph(sheet, null, new[] { time }, new[] { dose }, new ScatterChartBuilder(), "1. RF Chart", "1 - X2 R/F", false);

            // The dose column was built with 2 and 3, and its header is read from C2, which is row
            // 2, column 3.
            Assert.Equal("Dose [Gy]", sheet.Worksheet.Range["C2"].Value2);
            // Excel stores numbers as double, so the float inputs come back as 0.0, 0.5 and 1.0.
            Assert.Equal(new object[] { 0.0, 0.5, 1.0 }, ((object[,])time.DataColumnRange.Value2).Cast<object>());
            Assert.NotNull(workbook.GetWorksheetWrapper("1. RF Chart"));
            _Chart chart = added.OfType<Chart>().Single();
            // Only the y column becomes a series; the x column supplies the category values and
            // the axis title checked below.
            Series series = ((SeriesCollection)chart.SeriesCollection(Missing.Value)).Cast<Series>().Single();
            Assert.Equal("Dose [Gy]", series.Name);
            Assert.Equal(new object[] { 1.0, 2.0, 3.0 }, ((object[,])((Range)series.Values).Value2).Cast<object>());
            Assert.Equal("Time [s]", ((Axis)chart.Axes(XlAxisType.xlCategory, XlAxisGroup.xlPrimary)).AxisTitle.Text);
            Assert.Equal(0, workbook.Workbook.Charts.Count);
        }

        [Fact]
        public void WorkbookAndSheetAddedInExcelReachSpreadsheetWrapperEvents()
        {
            var spreadsheet = new SpreadsheetWrapper();
            var events = new List<string>();
            // Each handler appends a line, so the list records both which events fire and their
            // order.
            spreadsheet.ConnectionChange += (s, e) => events.Add("connected " + spreadsheet.Connected);
            spreadsheet.WorkbookOpen += (s, e) => events.Add("open " + e.WorkbookWrapper.Name);
            spreadsheet.WorksheetInsert += (s, e) => events.Add("insert " + e);
            spreadsheet.Refresh();
            Application excel = spreadsheet.ApplicationWrappers.Single().Application;

            // The workbook and the sheet are added in Excel itself, not through the wrapper, so
            // the expected events must come from Excel's own notifications.
            Workbook book = excel.Workbooks.Add(Missing.Value);
            book.Worksheets.Add(Missing.Value, Missing.Value, Missing.Value, Missing.Value);
            spreadsheet.Dispose();

            // The workbook added in Excel surfaces as "Book2", and the insert event formats as
            // "workbook: [sheets]".
            Assert.Equal(new[] { "connected True", "open Book2", "insert Book2: [Sheet2]", "connected False" }, events);
            // After Dispose, no workbook is expected to remain open in that Excel instance.
            Assert.Equal(0, excel.Workbooks.Count);
        }
    }
}
