/*
 * Writes measurements as rows into the selected Excel worksheet and can also export each
 * measurement's waveforms as chart data and a chart on their own sheets. SetExportData must run
 * before Export: it resets the per-export state, sorts the distinct measurements, asks the
 * subclass's GetRowValues for each row's cells and records the covered ExportArea. Export then
 * writes each row with one array assignment, records the row and its measurement in a static
 * history used by the undo and redo checks, and finally applies date and time formats, column
 * hiding and comment-column widths. Date and time cells are gathered by the static CheckDateTime
 * into static lists, so they are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using OfficeApplication.MSExcel;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using IMeasurement = Seldanor.View.Domain.Session.IMeasurement;
using Seldanor.View.Language;
using Excel = Microsoft.Office.Interop.Excel;

namespace Seldanor.View.Domain.ExcelConnection
{
    internal abstract partial class ExcelExportLogic : IExcelExportLogic
    {
        /// <summary>
        /// Width given to each column that holds a comment cell, in Excel column-width units.
        /// </summary>
        private const int commentColWidth = 50;
        /// <summary>
        /// Chart data series start in row 2, below the title that WriteChartTitle writes in row 1.
        /// </summary>
        private const int chartDatarow = 2;
        private const int maxSheetNameLength = 31;

        /// <summary>
        /// Maps a sheet row number to the measurement last exported there. It is keyed by row alone
        /// and is static, so it is shared by all instances. Reset leaves it untouched; only
        /// ClearExportHistory empties it.
        /// </summary>
        private static readonly IDictionary<int, IMeasurement> exportHistory = new Dictionary<int, IMeasurement>();
        private ObservableCollection<PanelLayout> panelLayouts;
        private IEnumerable<IMeasurement> sortedMeasurements;

        /// <summary>
        /// Next free chart-data column for the current measurement. WriteChartTitle sets it one
        /// past the title column, and GetDataValues advances it for each waveform.
        /// </summary>
        private int chartDatacol;
        /// <summary>
        /// Column of the current measurement's title, which is reused for the "Date Time" series.
        /// </summary>
        private int currentChartDatacol;
        private SpreadsheetModel mySpreadsheetModel;
        private SpreadsheetWrapper mySpreadsheetWrapper;
        /// <summary>
        /// Static like the history, since the static CheckDateTime collects into them; Reset
        /// renews them for each export.
        /// </summary>
        private static List<ICellDataFormat> dateCells = new List<ICellDataFormat>();
        private static List<ICellDataFormat> timeCells = new List<ICellDataFormat>();
        /// <summary>
        /// Row cells per measurement, filled by Process and read back by Export in the order of
        /// sortedMeasurements.
        /// </summary>
        private Dictionary<IMeasurement, List<ICellDataFormat>> ExportContent { get; set; }

        /// <summary>
        /// Cells that hold a comment, widened and wrapped after the export.
        /// </summary>
        protected List<ExcelCell> CommentCells { get; private set; }

        /// <summary>
        /// The right-hand cell of the last row written.
        /// </summary>
        public ExcelCell LastRowStopCell { get; private set; }

        /// <summary>
        /// The cells of one measurement's row, placed from the given start cell.
        /// </summary>
        protected abstract List<ICellDataFormat> GetRowValues(IMeasurement measurement, ExcelCell cell);

        /// <summary>
        /// Leaves the spreadsheet model and wrapper unset, so any method that reaches the worksheet
        /// through them fails.
        /// </summary>
        public ExcelExportLogic()
        {
            CommentCells = new List<ExcelCell>();
        }

        public ExcelExportLogic(SpreadsheetWrapper spreadsheetWrapper, SpreadsheetModel spreadsheetModel)
        {
            CommentCells = new List<ExcelCell>();
            mySpreadsheetWrapper = spreadsheetWrapper;
            mySpreadsheetModel = spreadsheetModel;
        }

        public ExcelArea ExportArea { get; private set; }

        /// <summary>
        /// False when no export area has been set or no worksheet is selected; otherwise the
        /// application wrapper decides for the whole area.
        /// </summary>
        public bool ContainsDataCells()
        {
            Excel.Range area = GetAreaRange(ExportArea);
            return area != null && mySpreadsheetModel.SelectedApplicationWrapper.ContainsDataCells(area);
        }

        /// <summary>
        /// Does nothing before SetExportData has set an area, or when no worksheet is selected.
        /// </summary>
        public void Unmerge()
        {
            Excel.Range area = GetAreaRange(ExportArea);
            if (area == null)
            {
                return;
            }

            area.UnMerge();
        }

        /// <summary>
        /// Runs only at the end of Export. It sets Hidden again on the area's already hidden entire
        /// columns, then widens and wraps the comment columns.
        /// </summary>
        private void FormatExportRange()
        {
            if (GetAreaRange(ExportArea) == null)
            {
                return;
            }

            foreach (Excel.Range column in GetHiddenColumns())
            {
                column.Hidden = true;
            }

            FormatCommentColumns();
        }

        private IEnumerable<Excel.Range> GetHiddenColumns()
        {
            var hiddenColumns = new List<Excel.Range>();
            foreach (Excel.Range column in GetAreaRange(ExportArea).Columns)
            {
                if (column.EntireColumn.Hidden)
                {
                    hiddenColumns.Add(column.EntireColumn);
                }
            }

            return hiddenColumns;
        }

        /// <summary>
        /// Each comment cell widens its entire column to commentColWidth and turns on text wrapping
        /// there.
        /// </summary>
        private void FormatCommentColumns()
        {
            foreach (ExcelCell commentCell in CommentCells)
            {
                Excel.Range cellRange = GetCellRange(commentCell);
                cellRange.EntireColumn.ColumnWidth = commentColWidth;
                cellRange.WrapText = true;
            }
        }

        /// <summary>
        /// Returns null when no worksheet is selected; a single cell is addressed by passing its
        /// name as both corners.
        /// </summary>
        private Excel.Range GetCellRange(ExcelCell cell)
        {
            Excel.Worksheet worksheet = mySpreadsheetModel.SelectedWorksheetWrapper.Worksheet;
            return worksheet?.Range[cell.Name, cell.Name];
        }

        /// <summary>
        /// Null for a null area or a missing worksheet. Callers treat null as "nothing to do".
        /// </summary>
        private Excel.Range GetAreaRange(ExcelArea excelArea)
        {
            if (excelArea == null)
            {
                return null;
            }

            Excel.Worksheet worksheet = mySpreadsheetModel.SelectedWorksheetWrapper.Worksheet;
            return worksheet?.Range[excelArea.StartCell.Name, excelArea.StopCell.Name];
        }

        /// <summary>
        /// Clears only the values in the export area and keeps its formats; it is a no-op without
        /// an area.
        /// </summary>
        public void ClearContents()
        {
            Excel.Range selectedRange = GetAreaRange(ExportArea);
            if (selectedRange == null)
            {
                return;
            }

            selectedRange.ClearContents();
        }

        /// <summary>
        /// Looks the row up in the shared history and returns null when nothing was exported to
        /// that row.
        /// </summary>
        public IMeasurement GetExportHistoryAt(ExcelCell cell)
        {
            if (!exportHistory.ContainsKey(cell.Row))
            {
                return null;
            }

            return exportHistory[cell.Row];
        }

        public void ClearExportHistory()
        {
            exportHistory.Clear();
        }


        /// <summary>
        /// True when the row just above the cell holds an exported measurement. For example, after
        /// rows 5 to 7 were exported, a cell in row 8 can undo because row 7 is present.
        /// </summary>
        public bool CanUndo(ExcelCell cel)
        {
            return exportHistory.ContainsKey(cel.Row - 1);
        }

        /// <summary>
        /// True when the cell's own row holds an exported measurement. In the rows 5 to 7 example,
        /// row 8 cannot redo.
        /// </summary>
        public bool CanRedo(ExcelCell cel)
        {
            return exportHistory.ContainsKey(cel.Row);
        }


        /// <summary>
        /// Returns at once for a measurement without waveforms, which also keeps the later Max and
        /// Waveforms[0] lookups from running on an empty list. Data columns go by default to a
        /// shared "Charts data" sheet. When that name or the chart sheet name would exceed Excel's
        /// 31-character sheet name limit, both names are rebuilt from the short base "{Number}."
        /// and the data then goes to a sheet of its own.
        /// </summary>
        public void ExportX2DataAndGraph(IMeasurement measurement, IChartBuilder chartBuilder, bool onlyData)
        {
            if (measurement.Waveforms.Count <= 0)
            {
                return;
            }

            //long sheet name before checking if chart already exists
            string sheetBasename = GetBasicSheetName(measurement, false);
            // Fixed shared sheet. Each measurement gets its own five-column block there, found by
            // WriteChartTitle.
            string chartDataSheetName = "Charts data";
            string chartSheetName = GetSheetName(sheetBasename, true);

            if (chartDataSheetName.Length > maxSheetNameLength || chartSheetName.Length > maxSheetNameLength)
            {
                sheetBasename = GetBasicSheetName(measurement, true);
                chartDataSheetName = GetSheetName(sheetBasename, false);
                chartSheetName = GetSheetName(sheetBasename, true);
            }

            WorksheetWrapper chartSheet = SetupChartSheet(chartDataSheetName);
            // The title text "{Number} - {DetectorName}" is both written to the data sheet and
            // passed on as the chart title.
            WriteChartTitle(measurement.Number + " - " + measurement.DetectorName, chartSheet);
            ExportGraphData(measurement, chartBuilder, chartSheetName, measurement.Number + " - " + measurement.DetectorName, chartSheet, onlyData);
        }

        /// <summary>
        /// Unlike GetAreaRange, this reads the worksheet and workbook without a null check.
        /// </summary>
        public void GetSheetAndBookName(out string workSheetName, out string workBookName)
        {
            workSheetName = mySpreadsheetModel.SelectedWorksheetWrapper.Worksheet.Name;
            workBookName = mySpreadsheetModel.SelectedWorkbookWrapper.Workbook.Name;
        }

        /// <summary>
        /// Appends the localized chart or chart-data word to the base name. If a sheet of that name
        /// already exists, the first free "(n)" suffix is used instead.
        /// </summary>
        private string GetSheetName(string baseName, bool isChart)
        {
            string newSheetName = string.Format("{0} {1}", baseName, isChart ? Strings.Chart : Strings.Chart_Data);
            return ExistSheetName(newSheetName) ? GetVersionedName(newSheetName) : newSheetName;
        }

        /// <summary>
        /// Gives "{Number}. {short detector name}", or only "{Number}." when shorter is set. For
        /// example, Number 12 and detector "X2 Sensor A" give "12. A".
        /// </summary>
        private static string GetBasicSheetName(IMeasurement measurement, bool shorter)
        {
            int v = measurement.Number;
            if (shorter)
            {
                return $"{v}.";
            }

            string shortSensorName = GetShortSensorName(measurement.DetectorName);
            return $"{v}. {shortSensorName}";
        }

        /// <summary>
        /// Removes every occurrence of "Sensor" and of the characters Excel forbids in sheet names.
        /// For names starting with "X2" it also removes every "X2" and every space, while other
        /// names keep their spaces. The result is trimmed.
        /// </summary>
        private static string GetShortSensorName(string sensorName)
        {
            string[] invalidChars;
            if (sensorName.StartsWith("X2"))
            {
                invalidChars = new[] { "X2", "Sensor", ":", "\\", "/", "?", "*", "[", "]", " " };
            }
            else
            {
                invalidChars = new[] { "Sensor", ":", "\\", "/", "?", "*", "[", "]" };
            }

            foreach (string t in invalidChars)
            {
                sensorName = sensorName.Replace(t, string.Empty);
            }

            return sensorName.Trim();
        }

        /// <summary>
        /// Reuses a sheet of that name in the selected workbook, or creates it when the lookup
        /// returns null.
        /// </summary>
        private WorksheetWrapper SetupChartSheet(string sheetName)
        {
            return mySpreadsheetModel.SelectedWorkbookWrapper.GetWorksheetWrapper(sheetName) ?? CreateChartSheet(sheetName);
        }

        /// <summary>
        /// Adds one worksheet after the last sheet and renames it, releasing the COM references
        /// along the way. DetectWorksheetChanges must run after the rename so that the wrapper list
        /// contains the new sheet under its final name before the lookup.
        /// </summary>
        private WorksheetWrapper CreateChartSheet(string chartSheetName)
        {
            Excel.Sheets worksheets = mySpreadsheetModel.SelectedWorkbookWrapper.Workbook.Sheets;
            Excel.Worksheet chartWorksheet = worksheets.Add(Type.Missing, worksheets[worksheets.Count], 1, Excel.XlSheetType.xlWorksheet);
            if (Marshal.IsComObject(worksheets)) Marshal.ReleaseComObject(worksheets);
            chartWorksheet.Name = chartSheetName;
            if (Marshal.IsComObject(chartWorksheet)) Marshal.ReleaseComObject(chartWorksheet);
            mySpreadsheetModel.SelectedWorkbookWrapper.DetectWorksheetChanges();
            return mySpreadsheetModel.SelectedWorkbookWrapper.GetWorksheetWrapper(chartSheetName);
        }

        /// <summary>
        /// Tries "(2)", "(3)" and so on, and returns the first name that no existing sheet uses.
        /// </summary>
        private string GetVersionedName(string sheetName)
        {
            int version = 2;
            string versionedName = null;
            while (version < int.MaxValue)
            {
                versionedName = $"{sheetName} ({version++})";
                if (!ExistSheetName(versionedName))
                {
                    break;
                }
            }

            return versionedName;
        }

        /// <summary>
        /// Case-insensitive match against the names of the workbook's known worksheet wrappers.
        /// </summary>
        private bool ExistSheetName(string sheetName)
        {
            string toCompare = sheetName.ToLower();
            return mySpreadsheetModel.SelectedWorkbookWrapper.WorksheetWrappers.Any(worksheetWrapper =>
                worksheetWrapper.Name.ToLower().Equals(toCompare, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Scans row 1 at columns 1, 6, 11 and onward until it finds an empty cell, so each
        /// measurement takes a five-column block. For example, with titles already in A1 and F1 it
        /// writes to column 11. Then currentChartDatacol is set to 11 and chartDatacol to 12 for
        /// the time column.
        /// </summary>
        private void WriteChartTitle(string title, WorksheetWrapper sheet)
        {
            int column = -4;
            Excel.Range range;
            do
            {
                column += 5;
                range = sheet.GetRange(new ExcelCell(1, column));
            } while (range.Value2 != null);

            currentChartDatacol = column;
            chartDatacol = column;
            ExcelCell cell = new ExcelCell(1, chartDatacol);
            new CellDataFormat(cell, 0, 0, title).WriteData(sheet.Worksheet, 1000);
            sheet.Worksheet.Range[cell.Name].EntireColumn.AutoFit();
            chartDatacol++;
        }

        /// <summary>
        /// Builds the time column first, because it fixes chartDatacol, and then one data column
        /// per waveform. A "Date Time" series is added only when the longest waveform's key is an
        /// R1 rate. The wrapper then writes the data and, unless onlyData is set, the chart.
        /// </summary>
        private void ExportGraphData(IMeasurement measurement, IChartBuilder chartBuilder, string sheetName, string title,
            WorksheetWrapper sheet, bool onlyData)
        {
            //Get data in values and time columns
            IList<ChartBuilderData<float>> timeColumns = GetTimeColumns(measurement, sheet, out Waveform longestWaveformInTime);
            IList<ChartBuilderData<float>> dataValues = GetDataValues(measurement, sheet);
            ChartBuilderData<DateTime> dateTime = null;
            if (R1MeasurementParser.IsR1Rate(longestWaveformInTime.Key))
            {
                dateTime = GetDateTimeForWaveformSamples(measurement, timeColumns[0], sheet, longestWaveformInTime.SampleRate);
            }

            mySpreadsheetWrapper.ExportDataAndGraph(sheet, dateTime, timeColumns, dataValues, chartBuilder, sheetName, title, onlyData);
        }

        /// <summary>
        /// Gives each of the N time-column rows the timestamp measurement.DateTime + (i + 1 - N) /
        /// sampleRate seconds, so the last row equals the measurement time and earlier rows lie
        /// before it. For example, with N = 3 and 2 Hz the offsets are -1, -0.5 and 0 seconds. This
        /// series is written in the title column.
        /// </summary>
        private ChartBuilderData<DateTime> GetDateTimeForWaveformSamples(IMeasurement measurement, ChartBuilderData<float> xValues, WorksheetWrapper sheet, float sampleRate)
        {
            DateTime[] values = new DateTime[xValues.DataColumn.Count];

            for (int i = xValues.DataColumn.Count - 1; i >= 0; i--)
            {
                //Lägg till sample tiden från mätningsstarten och sedan varje delta sample tid.
                values[i] = measurement.DateTime.AddSeconds((i + 1 - xValues.DataColumn.Count) * (1.0 / sampleRate));
            }

            return new ChartBuilderData<DateTime>(sheet, "Date Time", chartDatarow, currentChartDatacol, values);
        }

        /// <summary>
        /// Returns a single column, the X samples of the longest waveform interpolated up to the
        /// highest sample rate among the measurement's waveforms. The label unit is "s" for R1
        /// rates and "ms" otherwise.
        /// </summary>
        private IList<ChartBuilderData<float>> GetTimeColumns(IMeasurement measurement, WorksheetWrapper sheet, out Waveform longestWaveformInTime)
        {
            IList<ChartBuilderData<float>> columns = new List<ChartBuilderData<float>>();
            float maxSampleRate = measurement.Waveforms.Max(it => it.SampleRate);
            longestWaveformInTime = LongestWaveformInTime(measurement);

            bool isR1Rate = R1MeasurementParser.IsR1Rate(longestWaveformInTime.Key);
            string label = string.Format(Strings.SpreadsheetController_XLabelForChart, isR1Rate ? "s" : "ms");
            float[] samples = InterpolateIfNedded(longestWaveformInTime, maxSampleRate, longestWaveformInTime.XSamples);
            ChartBuilderData<float> columnData = new ChartBuilderData<float>(sheet, label, chartDatarow, chartDatacol, samples);
            columns.Add(columnData);
            return columns;
        }

        /// <summary>
        /// Compares the last X sample of each waveform. On a tie the earlier waveform is kept.
        /// </summary>
        private static Waveform LongestWaveformInTime(IMeasurement measurement)
        {
            int index = 0;
            for (int i = 1; i < measurement.Waveforms.Count; i++)
            {
                if (measurement.Waveforms[i].XSamples.Last() > measurement.Waveforms[index].XSamples.Last())
                {
                    index = i;
                }
            }

            return measurement.Waveforms[index];
        }

        private static float WaveformTime(Waveform waveform)
        {
            return waveform.XSamples.Max(it => it);
        }

        /// <summary>
        /// A waveform that spans the full time of the longest waveform, within 1e-6, is
        /// interpolated to the highest sample rate. A shorter and slower waveform is stretched to
        /// end at the row of the interpolated time axis closest to its own last X value. A shorter
        /// waveform at the highest rate is kept as is. Each column takes the next chartDatacol.
        /// </summary>
        private IList<ChartBuilderData<float>> GetDataValues(IMeasurement measurement, WorksheetWrapper sheet)
        {
            //Interpolate graphs with low resolution to fit with the fast ones
            float maxSampleRate = measurement.Waveforms.Max(it => it.SampleRate);

            Waveform longestWaveform = LongestWaveformInTime(measurement);
            float maxTime = WaveformTime(longestWaveform);

            IList<ChartBuilderData<float>> columns = new List<ChartBuilderData<float>>();
            foreach (Waveform waveform in measurement.Waveforms)
            {
                string header = waveform.Label + " [" + waveform.Unit + "]";
                float[] samples;

                if (Math.Abs(WaveformTime(waveform) - maxTime) < .000001)
                {
                    samples = InterpolateIfNedded(waveform, maxSampleRate, waveform.YSamples);
                }
                else
                {
                    if (waveform.SampleRate < maxSampleRate)
                    {
                        float[] maximumValues = InterpolateIfNedded(longestWaveform, maxSampleRate, longestWaveform.XSamples);
                        float time = waveform.XSamples.Last();
                        // Picks the time value nearest to the waveform's end. For example, on an
                        // axis of 0, 1, ..., 10 with an end at 4.2, it picks 4 at index 4, so the
                        // waveform is interpolated to 5 samples.
                        float closest = maximumValues.Aggregate((x, y) => Math.Abs(x - time) < Math.Abs(y - time) ? x : y);
                        int iClosest = maximumValues.ToList().IndexOf(closest);
                        samples = Waveform.Interpolate(iClosest + 1, waveform.YSamples);
                    }
                    else
                    {
                        samples = waveform.YSamples;
                    }
                }

                ChartBuilderData<float> columnData = new ChartBuilderData<float>(sheet, header, chartDatarow, ++chartDatacol, samples);
                columns.Add(columnData);
            }

            return columns;
        }

        /// <summary>
        /// Only waveforms slower than maxSampleRate are resampled, to ceil(SampleCount *
        /// maxSampleRate / SampleRate) points. For example, 100 samples at 10 Hz with a maximum of
        /// 25 Hz give 250 points. Equal or faster rates return the samples unchanged.
        /// </summary>
        private static float[] InterpolateIfNedded(Waveform waveform, float maxSampleRate, float[] samples)
        {
            return !(waveform.SampleRate < maxSampleRate) ? samples :
                Waveform.Interpolate((int)Math.Ceiling(waveform.SampleCount * (maxSampleRate / waveform.SampleRate)), samples);
        }


        /// <summary>
        /// Checks the sample limit first, then exports with a scatter chart. A
        /// NullReferenceException is reported as Excel not connected, and a COMException as Excel
        /// not ready, both as InvalidOperationException.
        /// </summary>
        private void ExportX2GraphToSpreadsheetWork(IMeasurement measurement, bool onlyData)
        {
            try
            {
                PreventTooLargeWaveform(measurement);
                ExportX2DataAndGraph(measurement, new ScatterChartBuilder(), onlyData);
            }
            catch (NullReferenceException)
            {
                throw new InvalidOperationException(Strings.SpreadsheetController_ExcelNotConnected);
            }
            catch (COMException)
            {
                throw new InvalidOperationException(Strings.SpreadsheetController_ExcelNotReady);
            }
        }

        /// <summary>
        /// Any failure to read the Excel main version counts as 15, which skips the check. Only for
        /// version numbers of 12 or below does a waveform with more than 32000 samples stop the
        /// export.
        /// </summary>
        public static void PreventTooLargeWaveform(IMeasurement measurement)
        {
            int excelVersion;
            try
            {
                excelVersion = ExcelUtils.GetExcelMainVersionNo();
            }
            catch
            {
                excelVersion = 15;
            }

            if (excelVersion <= 12)
            {
                if (measurement.Waveforms.Any(x => x.SampleCount > 32000))
                {
                    throw new InvalidOperationException(Strings.SpreadsheetController_MeasurementExport_TooManySamples);
                }
            }
        }

        #region Exel export

        /// <summary>
        /// Wraps the single measurement in a list and runs the same path as the many-measurement
        /// overload.
        /// </summary>
        public void SetExportData(ObservableCollection<PanelLayout> layouts, IMeasurement measurement, ExcelCell cell)
        {
            SetExportData(layouts, new List<IMeasurement>() { measurement }, cell);
        }

        /// <summary>
        /// The layouts are stored before the null checks, so they stay assigned even when this
        /// throws. GetPanelLayout relies on them later.
        /// </summary>
        public void SetExportData(ObservableCollection<PanelLayout> layouts, IEnumerable<IMeasurement> measurements, ExcelCell cell)
        {
            panelLayouts = layouts;

            if (measurements == null)
            {
                throw new ArgumentNullException(nameof(measurements));
            }

            if (cell == null)
            {
                throw new ArgumentNullException(nameof(cell));
            }

            Process(measurements, cell);
        }

        /// <summary>
        /// Distinct is needed because ExportContent.Add would throw on a repeated measurement. The
        /// area spans from the start cell down recCount rows and across to the largest column any
        /// row uses, with a minimum of column 1. Each measurement gets a fresh clone of the cell,
        /// moved before the next row. With no measurements, the stop row ends up one above the
        /// start row.
        /// </summary>
        private void Process(IEnumerable<IMeasurement> measurements, ExcelCell cell)
        {
            // Renews CommentCells and the date and time lists before GetRowValues runs, so
            // anything gathered there belongs to this export only.
            Reset();
            ExcelCell clone = new ExcelCell(cell.Row, cell.Column);
            sortedMeasurements = Sort(measurements.Distinct()).ToList();
            int recCount = sortedMeasurements.Count();
            int row = clone.Row;
            int firsCol = clone.Column;
            int lastRow = row + recCount - 1;
            int lastCol = 1;

            foreach (IMeasurement measurement in sortedMeasurements)
            {
                List<ICellDataFormat> rowValues = GetRowValues(measurement, clone);
                ExportContent.Add(measurement, rowValues);
                int[] maxAndMinCol = GetMinMaxColumnIndices(rowValues);
                lastCol = Math.Max(lastCol, maxAndMinCol[1]);
                clone = clone.Clone();
                clone.Move(0, 1);
            }

            ExportArea = new ExcelArea(new ExcelCell(row, firsCol), new ExcelCell(lastRow, lastCol));
        }

        /// <summary>
        /// Orders by session start date, then measurement time, then number. Process and Export
        /// both rely on this order.
        /// </summary>
        public static IEnumerable<IMeasurement> Sort(IEnumerable<IMeasurement> measurements)
        {
            return measurements.OrderBy(it => it.MeasurementContext.SessionStartDate).ThenBy(it => it.DateTime).ThenBy(it => it.Number);
        }

        /// <summary>
        /// Same as Export with no progress reporting, no waveforms and full charts.
        /// </summary>
        public int Export()
        {
            return Export(null);
        }

        /// <returns>#Measurements handled</returns>
        public int Export(BackgroundWorker progressReporter, bool includeWaveForm = false, bool onlyData = false)
        {
            // Rows are written downward from the area's start row, one per measurement. Progress
            // is reported halfway through and at the end of each one; with 4 measurements the
            // first row reports 12 and then 25. A cancel stops before the next row. When no row
            // was written, including with an empty ExportContent, the loop never divides and 0 is
            // returned before any formatting.
            int count = ExportContent.Count;
            int countDone = 0;
            ExcelCell rowCell = ExportArea.StartCell;
            progressReporter?.ReportProgress(0);
            foreach (IMeasurement measurement in sortedMeasurements)
            {
                if (progressReporter?.CancellationPending == true)
                {
                    break;
                }

                ExportRow(ExportContent[measurement], rowCell);
                AddToCache(measurement, rowCell);
                rowCell = new ExcelCell(rowCell.Row + 1, rowCell.Column);
                progressReporter?.ReportProgress((int)(100.0f * (countDone + 0.5) / count));
                if (includeWaveForm)
                {
                    ExportX2GraphToSpreadsheetWork(measurement, onlyData);
                }

                countDone++;
                progressReporter?.ReportProgress(100 * countDone / count);
            }

            if (countDone == 0)
            {
                return 0;
            }

            SetCellFormatAsDateFor(dateCells);
            SetCellFormatAsTimeFor(timeCells);
            FormatExportRange();
            return countDone;
        }

        /// <summary>
        /// Writes the row's cells as one 1-by-n array from its smallest to its largest column. When
        /// no worksheet is selected, the method returns without writing and LastRowStopCell stays
        /// as it was. A COMException while writing is reported as a read-only sheet.
        /// </summary>
        private void ExportRow(IEnumerable<ICellDataFormat> rowData, ExcelCell cell)
        {
            try
            {
                IList<ICellDataFormat> enumerable = rowData as IList<ICellDataFormat> ?? rowData.ToList();
                int[] maxAndMinCol = GetMinMaxColumnIndices(enumerable);
                int minColumnNo = maxAndMinCol[0];
                int maxColumnNo = maxAndMinCol[1];
                object[,] rowValues = GetRowObjectArray(enumerable, minColumnNo, maxColumnNo);
                ExcelArea currentRowRange = new ExcelArea(new ExcelCell(cell.Row, minColumnNo), new ExcelCell(cell.Row, maxColumnNo));
                Excel.Worksheet worksheet = mySpreadsheetModel.SelectedWorksheetWrapper.Worksheet;
                if (worksheet == null)
                {
                    return;
                }

                LastRowStopCell = new ExcelCell(cell.Row, maxColumnNo);

                // remove number format da Excel will put nr=0 even if value=vide
                try
                {
                    worksheet.Range[currentRowRange.Name].NumberFormat = "";
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }

                // write row data in Excel
                worksheet.Range[currentRowRange.Name].Value2 = rowValues;
            }
            catch (COMException e)
            {
                Console.WriteLine(e);
                throw new InvalidOperationException(Strings.ExcelExport_ErrorReadOnlySheet);
            }
        }

        /// <summary>
        /// Returns {min, max} of the cells' columns. An empty row yields {int.MaxValue,
        /// int.MinValue}.
        /// </summary>
        private static int[] GetMinMaxColumnIndices(IEnumerable<ICellDataFormat> rowData)
        {
            int minCol = int.MaxValue;
            int maxCol = int.MinValue;
            foreach (ICellDataFormat item in rowData)
            {
                int column = item.Column;
                minCol = Math.Min(column, minCol);
                maxCol = Math.Max(column, maxCol);
            }

            return new int[] { minCol, maxCol };
        }

        /// <summary>
        /// Every position starts as an empty string, so columns without a cell are written blank.
        /// For example, cells in columns 3, 5 and 6 give a width of 4, and index 1 (column 4) stays
        /// "". When two cells share a column, the later one wins.
        /// </summary>
        private static object[,] GetRowObjectArray(IEnumerable<ICellDataFormat> rowData, int minColumnNo, int maxColumnNo)
        {
            object[,] rowValues = new object[1, maxColumnNo - minColumnNo + 1];
            for (int i = 0; i < rowValues.Length; i++)
            {
                rowValues[0, i] = "";
            }

            foreach (ICellDataFormat data in rowData)
            {
                rowValues[0, data.Column - minColumnNo] = GetCellDataObject(data);
            }

            return rowValues;
        }

        /// <summary>
        /// Text cells are checked for date or time form on their raw text and then written trimmed.
        /// Any other cell must be a CellNumberFormat, whose data is written as is.
        /// </summary>
        private static object GetCellDataObject(ICellDataFormat data)
        {
            if (!(data is CellDataFormat cellDataFormat))
            {
                return ((CellNumberFormat)data).Data;
            }

            CheckDateTime(cellDataFormat);
            return cellDataFormat.Data.Trim();
        }

        private static void CheckDateTime(CellDataFormat cellDataFormat)
        {
            // Only the exact forms "MM/dd/yyyy", as the formats write dates, and "HH:mm:ss"
            // count. A date match is checked first, so a cell is never added to both lists.
            bool isDate = DateTime.TryParseExact(cellDataFormat.Data, "MM/dd/yyyy", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out _);
            bool isTime = DateTime.TryParseExact(cellDataFormat.Data, "HH:mm:ss", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out _);

            if (isDate)
            {
                dateCells.Add(cellDataFormat);
                return;
            }

            if (isTime)
            {
                timeCells.Add(cellDataFormat);
            }
        }

        /// <summary>
        /// A later export to the same row replaces the earlier measurement in the shared history.
        /// </summary>
        private static void AddToCache(IMeasurement measurement, ExcelCell cell)
        {
            if (exportHistory.ContainsKey(cell.Row))
            {
                exportHistory[cell.Row] = measurement;
            }
            else
            {
                exportHistory.Add(cell.Row, measurement);
            }
        }

        /// <summary>
        /// Clears the per-export state but not the export history.
        /// </summary>
        private void Reset()
        {
            sortedMeasurements = null;
            dateCells = new List<ICellDataFormat>();
            timeCells = new List<ICellDataFormat>();
            ExportArea = null;
            ExportContent = new Dictionary<IMeasurement, List<ICellDataFormat>>();
            CommentCells = new List<ExcelCell>();
        }

        /// <summary>
        /// Formats collected date cells as "yyyy-MM-dd". Failures to set the format are logged, and
        /// failures while finding the range are swallowed, so one bad cell does not stop the rest.
        /// </summary>
        private void SetCellFormatAsDateFor(IEnumerable<ICellDataFormat> cells)
        {
            foreach (ICellDataFormat item in cells)
            {
                try
                {
                    ExcelCell cell = new ExcelCell(item.Row, item.Column);
                    Excel.Range range = mySpreadsheetModel.SelectedWorksheetWrapper.GetRange(cell);
                    if (range == null)
                    {
                        continue;
                    }

                    try
                    {
                        range.NumberFormat = "yyyy-MM-dd";

                    }
                    catch (Exception x)
                    {
                        Console.WriteLine(x);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Formats collected time cells as "HH:mm:ss". Only the format assignment is guarded, so an
        /// error from GetRange ends the loop.
        /// </summary>
        private void SetCellFormatAsTimeFor(IEnumerable<ICellDataFormat> cells)
        {
            foreach (ICellDataFormat item in cells)
            {
                ExcelCell cell = new ExcelCell(item.Row, item.Column);
                Excel.Range range = mySpreadsheetModel.SelectedWorksheetWrapper.GetRange(cell);
                if (range != null)
                {
                    try
                    {
                        range.NumberFormat = "HH:mm:ss";
                    }
                    catch (Exception x)
                    {
                        Console.WriteLine(x);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the first layout whose DetectorKey equals the key, or null. It needs the layouts
        /// stored by SetExportData.
        /// </summary>
        protected PanelLayout GetPanelLayout(string sensorKey)
        {
            foreach (PanelLayout panelLayout in panelLayouts)
            {
                if (panelLayout.DetectorKey.Equals(sensorKey))
                {
                    return panelLayout;
                }
            }

            return null;
        }
    }
}
