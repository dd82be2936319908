/*
 * Checks how parsed X2 measurements are written to a worksheet in the X2, XiView and Custom export
 * formats, and how waveform data and charts are exported. Each test builds a measurement from
 * inline XML with X2. Export then creates a wrapper, model and export logic, exports one
 * measurement with a fixed panel layout, and returns the selected worksheet. Row reads the cells
 * back for comparison. The last test goes through SessionController instead, and relies on
 * AutoSend and on undo and redo that finish asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Threading;
using Microsoft.Office.Interop.Excel;
using Moq;
using OfficeApplication.MSExcel;
using Seldanor.View.Domain;
using Seldanor.View.Domain.ExcelConnection;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Session;
using Seldanor.View.Language;
using X2Sdk.Translators;
using Xunit;

namespace SeldanorViewDomain.Tests
{
    /// <summary>
    /// ExcelExportLogic as SpreadsheetController builds it, through SpreadsheetFactory, writing into
    /// the Excel stand-in; measurements come from X2 measurement XML through MeasurementParserSdk.
    /// </summary>
    public class SpreadsheetExportTests
    {
        /// <summary>
        /// DoseLengthProduct is 2500 mGycm. XiView and Custom expect 2.5 Gycm (2500 / 1000), while
        /// the auto-send test expects the raw 2500 in mGycm.
        /// </summary>
        private const string Ct = "<Item key='DoseLengthProduct' name='DLP'><ScaledValue unit='mGycm'><Value digits='1'>2500</Value></ScaledValue><UnscaledValue unit='mGycm'><Value digits='1'>2500</Value></UnscaledValue></Item>";
        /// <summary>
        /// The base unit serial BU1 and the CT serial CT9 appear in XiView as "BU1 / CT9". The
        /// temperature text uses a decimal comma, "21,5 °C", and XiView expects it split into 21.5
        /// and "°C".
        /// </summary>
        private const string CtMetadata = "<Metadata key='' name='' text=''><Metadata key='BaseUnit' name='X2' text=''><Metadata key='SerialNumber' name='SN' text='BU1'/></Metadata>"
                                          + "<Metadata key='Ct' name='X2 CT' text=''><Metadata key='SerialNumber' name='SN' text='CT9'/><Metadata key='Temperature' name='Temperature' text='21,5 °C'/></Metadata></Metadata>";

        /// <summary>
        /// Wraps the item XML in a measurement with a fixed id, date and time, a single kV setting,
        /// and session index 7, which becomes the leading "7" column. The extra XML goes after
        /// Settings and is how the tests supply metadata. type defaults to Completed.
        /// </summary>
        internal static X2Measurement X2(string probeKey, string probeName, string items, string extra = "", string type = "Completed")
        {
            // Arguments are inserted raw into single-quoted attributes, so they must not contain
            // apostrophes or XML special characters.
            var xml = $"<Measurement id='m1' dateTime='2024-03-07T10:20:30' type='{type}' probeKey='{probeKey}' probeName='{probeName}'>"
                      + $"<Items>{items}</Items><Settings><Setting name='kV'>80</Setting></Settings>{extra}"
                      + "<BaseUnitContext><SessionId>s1</SessionId><SessionIndex>7</SessionIndex><SessionStartDate>2024-03-07T10:00:00</SessionStartDate></BaseUnitContext></Measurement>";
            return MeasurementParserSdk.ParseMeasurementFromBaseUnit(new MeasurementTranslator().Read(xml));
        }

        /// <summary>
        /// The order matters: Refresh comes before the model is built, and Update comes before
        /// SelectedWorkbookWrapper is read. The assertion that Export returns 1 matches the single
        /// measurement passed in.
        /// </summary>
        private static Worksheet Export(ExcelExportFormat format, IMeasurement measurement, IEnumerable<string> keys = null, UnitsExcelExport units = UnitsExcelExport.UnitsInColumns, bool includeWaveform = false, List<object> addedSheets = null)
        {
            var spreadsheet = new SpreadsheetWrapper();
            spreadsheet.Refresh();
            var model = new SpreadsheetModel(spreadsheet);
            model.Update();
            // The handler is subscribed before the logic is created so that chart sheets added
            // during the export are caught.
            if (addedSheets != null) model.SelectedWorkbookWrapper.Workbook.NewSheet += addedSheets.Add;
            var logic = SpreadsheetFactory.Create(format, spreadsheet, model, keys, units);
            // The layout always names Kvp and Dose, whatever the format, and is keyed to the
            // measurement's own detector.
            var layouts = new ObservableCollection<PanelLayout> { new PanelLayout { DetectorKey = measurement.DetectorKey, Keys = new List<string> { "Kvp", "Dose" } } };
            // The tests read their data from row 2 starting at column A, which matches
            // ExcelCell(2, 1).
            logic.SetExportData(layouts, new[] { measurement }, new ExcelCell(2, 1));
            Assert.Equal(1, logic.Export(null, includeWaveform));
            return model.SelectedWorksheetWrapper.Worksheet;
        }

        /// <summary>
        /// Value2 of a multi-cell range is a 2-D array, and Cast flattens it row by row. So "A2:K2"
        /// gives 11 cells from left to right, and "B2:B5" gives one column from top to bottom.
        /// </summary>
        private static object[] Row(Worksheet sheet, string area) => ((object[,])sheet.Range[area].Value2).Cast<object>().ToArray();

        [Fact]
        public void X2FormatWritesPanelLayoutValuesWithUnitsAndFormatsDateAndTime()
        {
            var rf = X2("Rf", "X2 R/F", "<Item key='Kvp' name='kVp'><ScaledValue unit='kV'><Value digits='1'>80.5</Value></ScaledValue><UnscaledValue unit='kV'><Value digits='1'>80.5</Value></UnscaledValue></Item>"
                                     + "<Item key='Dose' name='Dose'><ScaledValue unit='Gy'/><UnscaledValue unit='Gy'/><Error name='Under range'>low</Error></Item>");

            var sheet = Export(ExcelExportFormat.X2, rf);

            // The probe name "X2 R/F" is expected as "R/F". Dose has no value but has an error, so
            // "Under range" fills its value cell, its unit Gy is still written, and "Dose: low"
            // ends the row after the settings.
            Assert.Equal(new object[] { 7.0, "R/F", "03/07/2024", "10:20:30", 80.5, "kV", "Under range", "Gy", "/", "kV:80", "Dose: low" }, Row(sheet, "A2:K2"));
            // The date cell is expected to hold the text "03/07/2024" while its number format is
            // yyyy-MM-dd.
            Assert.Equal("yyyy-MM-dd", sheet.Range["C2"].NumberFormat);
            Assert.Equal("HH:mm:ss", sheet.Range["D2"].NumberFormat);
        }

        [Fact]
        public void XiViewFormatPutsCtValuesAtTheirOffsetsWithDoseLengthProductInGycm()
        {
            var ct = X2("Ct", "X2 CT", Ct, CtMetadata);

            var sheet = Export(ExcelExportFormat.XiView, ct);

            // Columns E and F are expected to be empty. In this format the session index is the
            // text "7", not the number 7.0.
            Assert.Equal(new object[] { 2.5, "Gycm", 21.5, "°C", null, null, "7", "BU1 / CT9", "03/07/2024" }, Row(sheet, "A2:I2"));
            Assert.Equal("kV:80", sheet.Range["K2"].Value2);
        }

        [Theory]
        [InlineData(UnitsExcelExport.UnitsInColumns, new object[] { "7", 2.5, "Gycm", "X2 CT" })]
        [InlineData(UnitsExcelExport.NoUnits, new object[] { "7", 2.5, "X2 CT", null })]
        public void CustomFormatWritesChosenColumnsWithOrWithoutUnits(UnitsExcelExport units, object[] expected)
        {
            var ct = X2("Ct", "X2 CT", Ct, CtMetadata);
            var keys = new[] { CustomExportItemHelpers.MeasurmentNumberKey, "DoseLengthProduct", CustomExportItemHelpers.SensorKey };

            var sheet = Export(ExcelExportFormat.Custom, ct, keys, units);

            Assert.Equal(expected, Row(sheet, "A2:D2"));
        }

        [Fact]
        public void WaveformDataAndChartOfAMeasurementAreExported()
        {
            var ct = X2("Ct", "X2 CT", "<Item key='DoseRate' name='Dose rate'><ScaledValue unit='Gy/s'><Value digits='2'>1.5</Value></ScaledValue><UnscaledValue unit='Gy/s'><Value digits='2'>1.5</Value></UnscaledValue>"
                                       + "<Waveform sampleRate='1000' timeOrigin='0' unit='Gy/s'><Samples>PwAAAD/AAABAIAAA</Samples></Waveform></Item>");

            var added = new List<object>();
            var sheet = Export(ExcelExportFormat.X2, ct, includeWaveform: true, addedSheets: added);

            var book = (Workbook)sheet.Parent;
            var data = book.Worksheets.Cast<Worksheet>().Single(x => x.Name == "Charts data");
            // The data block label joins the session index and the probe name.
            Assert.Equal("7 - X2 CT", data.Range["A1"].Value2);
            Assert.Equal(new object[] { string.Format(Strings.SpreadsheetController_XLabelForChart, "ms"), 0.0, 1.0, 2.0 }, Row(data, "B2:B5"));
            Assert.Equal(new object[] { "Dose rate [Gy/s]", 0.5, 1.5, 2.5 }, Row(data, "C2:C5"));
            Assert.Single(book.Worksheets.Cast<Worksheet>(), x => x.Name == "7. CT " + Strings.Chart);
            // The chart object is only reachable through the NewSheet capture. Its single series
            // is named from the item name and unit.
            Assert.Equal("Dose rate [Gy/s]", ((SeriesCollection)added.OfType<Chart>().Single().SeriesCollection(System.Reflection.Missing.Value)).Cast<Series>().Single().Name);
        }

        /// <summary>
        /// Live measurements reach the spreadsheet controller as SessionController adds them; undo
        /// and redo run on its worker.
        /// </summary>
        [Fact]
        public void AutoSendExportsCompletedMeasurementsAddedToTheSessionAndUndoRedoTheLastRow()
        {
            var instrument = new Mock<IInstrumentController>();
            // The instrument must report Connected.
            instrument.SetupGet(i => i.InstrumentStatus).Returns(new InstrumentStatus { InstrumentState = InstrumentStates.Connected });
            var domain = new Mock<IDomain>();
            domain.SetupGet(d => d.AppSettings).Returns(new Mock<SettingsBase>().Object);
            var session = new SessionController(Guid.NewGuid(), 1, domain.Object, instrument.Object, null, 2);
            session.AddPanelLayout(new PanelLayout { DetectorKey = "Ct", Keys = new List<string> { "DoseLengthProduct" } });
            var spreadsheet = session.SpreadsheetController;
            spreadsheet.Refresh();
            // AutoSend is switched on after Refresh, so each measurement added afterwards is
            // exported as it arrives.
            spreadsheet.AutoSend = true;

            // A Progressed measurement is added first, but the assertions expect only one row,
            // from the Completed measurement.
            session.AddMeasurement(X2("Ct", "X2 CT", Ct, CtMetadata, "Progressed"), true);
            session.AddMeasurement(X2("Ct", "X2 CT", Ct, CtMetadata), true);

            var sheet = spreadsheet.SelectedWorksheet.Wrapper.Worksheet;
            // Through the session the row starts at A1, and DoseLengthProduct keeps its mGycm
            // value and unit.
            Assert.Equal(new object[] { 7.0, "CT", "03/07/2024", "10:20:30", 2500.0, "mGycm" }, Row(sheet, "A1:F1"));
            Assert.Null(sheet.Range["A2"].Value2);
            Assert.True(spreadsheet.CanUndo);
            spreadsheet.DeleteLastExportedRow();
            // Undo runs on the controller's worker, so the test polls Busy for up to 30 seconds
            // and fails if the worker is still busy.
            Assert.True(SpinWait.SpinUntil(() => !spreadsheet.Busy, 30000));
            Assert.All(Row(sheet, "A1:H1"), Assert.Null);
            Assert.True(spreadsheet.CanRedo);
            spreadsheet.ExportLastDeletedRow();
            Assert.True(SpinWait.SpinUntil(() => !spreadsheet.Busy, 30000));
            // Redo writes the row back at A1, not below it.
            Assert.Equal(7.0, sheet.Range["A1"].Value2);
            Assert.Null(sheet.Range["A2"].Value2);
        }
    }
}
