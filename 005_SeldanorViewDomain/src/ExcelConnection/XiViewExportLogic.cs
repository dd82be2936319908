/*
 * Turns one measurement into the cells of one XiView spreadsheet row. Each cell is placed at a
 * column offset from the row's start cell. The detector key picks a sensor family, and that
 * family's table in columnOrders gives the column offset of each value key. A numeric value goes
 * at its offset and its unit at the next column. CT temperature and pressure come from parsed
 * metadata text. A metadata block follows: measurement number, serial numbers, date, time,
 * settings and comment. Any comment cell is also recorded in CommentCells. Volt detectors are
 * instead passed to the shared X2 row logic.
 */
using OfficeApplication.MSExcel;
using Seldanor.View.Domain.Extensions;
using Seldanor.View.Domain.Session;
using Seldanor.View.Language;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Seldanor.View.Domain.ExcelConnection
{
    internal class XiViewExportLogic : ExcelExportLogic
    {
        /// <summary>
        /// These strings serve as sensor-family keys in columnOrders and as prefixes or suffixes
        /// matched against detector keys in GetSensorType.
        /// </summary>
        private const string rfKey = "Rf";
        private const string dentKey = "Dent";
        private const string ctKey = "Ct";
        private const string masKey = "Mas";
        private const string mamKey = "Mam";
        private const string lightKey = "Light";
        private const string surveyKey = "Survey";
        private const string voltKey = "Volt";
        private const string metadataKey = "Metadata";

        /// <summary>
        /// Maps sensor family to a table from value key to column offset. It is filled only by the
        /// two-argument constructor; the parameterless one leaves it empty, so any lookup by sensor
        /// would throw.
        /// </summary>
        private readonly IDictionary<string, IDictionary<string, int>> columnOrders = new Dictionary<string, IDictionary<string, int>>();

        /// <summary>
        /// Each pair is a value key and its column offset. Offsets step by two because every value
        /// takes two columns, number then unit: TubeMas at 0 uses columns 0 and 1, TubeCurrent at 2
        /// uses 2 and 3. The metadata entry marks where the metadata block starts.
        /// </summary>
        private readonly KeyValuePair<string, int> masTubeAmpereSeconds = new KeyValuePair<string, int>("TubeMas", 0);
        private readonly KeyValuePair<string, int> masTubeCurrent = new KeyValuePair<string, int>("TubeCurrent", 2);
        private readonly KeyValuePair<string, int> masTubeMasPerPulse = new KeyValuePair<string, int>("TubeMasPerPulse", 4);
        private readonly KeyValuePair<string, int> masExposureTime = new KeyValuePair<string, int>("ExposureTime", 6);
        private readonly KeyValuePair<string, int> masPulses = new KeyValuePair<string, int>("Pulses", 8);
        private readonly KeyValuePair<string, int> masMetadata = new KeyValuePair<string, int>(metadataKey, 10);
        private readonly KeyValuePair<string, int> masPulseRate = new KeyValuePair<string, int>("PulseRate", 24);

        /// <summary>
        /// RF offsets, also used by the Mam table except for total filtration at 34. Metadata
        /// starts at 20, so an RF row's metadata, settings and comment fill columns from 20 onward.
        /// </summary>
        private readonly KeyValuePair<string, int> rfTubeVoltage = new KeyValuePair<string, int>("Kvp", 0);
        private readonly KeyValuePair<string, int> rfDose = new KeyValuePair<string, int>("Dose", 2);
        private readonly KeyValuePair<string, int> rfDoseRate = new KeyValuePair<string, int>("DoseRate", 4);
        private readonly KeyValuePair<string, int> rfExposureTime = new KeyValuePair<string, int>("ExposureTime", 6);
        private readonly KeyValuePair<string, int> rfPulses = new KeyValuePair<string, int>("Pulses", 8);
        private readonly KeyValuePair<string, int> rfPulseRate = new KeyValuePair<string, int>("PulseRate", 12);
        private readonly KeyValuePair<string, int> rfDosePerPulse = new KeyValuePair<string, int>("DosePerPulse", 14);
        private readonly KeyValuePair<string, int> rfHalfValueLayer = new KeyValuePair<string, int>("Hvl", 16);
        private readonly KeyValuePair<string, int> rfMetadata = new KeyValuePair<string, int>(metadataKey, 20);
        private readonly KeyValuePair<string, int> rfTotalFiltration = new KeyValuePair<string, int>("Tf", 34);

        /// <summary>
        /// CT offsets: DoseLengthProduct, Temperature and Pressure take 0 to 5, metadata starts at
        /// 6, and the dose values sit at 18 to 23.
        /// </summary>
        private readonly KeyValuePair<string, int> ctDoseRate = new KeyValuePair<string, int>("DoseRate", 18);
        private readonly KeyValuePair<string, int> ctExposureTime = new KeyValuePair<string, int>("ExposureTime", 20);
        private readonly KeyValuePair<string, int> ctDoseLengthProduct = new KeyValuePair<string, int>("DoseLengthProduct", 0);
        private readonly KeyValuePair<string, int> ctDose = new KeyValuePair<string, int>("Dose", 22);
        private readonly KeyValuePair<string, int> ctTemperature = new KeyValuePair<string, int>("Temperature", 2);
        private readonly KeyValuePair<string, int> ctPressure = new KeyValuePair<string, int>("Pressure", 4);
        private readonly KeyValuePair<string, int> ctMetadata = new KeyValuePair<string, int>(metadataKey, 6);

        /// <summary>
        /// Light uses only illuminance (0), luminance (4) and metadata from 10.
        /// </summary>
        private readonly KeyValuePair<string, int> lightLuminance = new KeyValuePair<string, int>("Luminance", 4);
        private readonly KeyValuePair<string, int> lightIlluminance = new KeyValuePair<string, int>("Illuminance", 0);
        private readonly KeyValuePair<string, int> lightMetadata = new KeyValuePair<string, int>("Metadata", 10);

        /// <summary>
        /// Survey DoseRatePeak at 2 is also the target when a survey DoseRate arrives with a "^" in
        /// its unit (see GetColumnOffset).
        /// </summary>
        private readonly KeyValuePair<string, int> surveyDoseRatePeak = new KeyValuePair<string, int>("DoseRatePeak", 2);
        private readonly KeyValuePair<string, int> surveyDoseRate = new KeyValuePair<string, int>("DoseRate", 4);
        private readonly KeyValuePair<string, int> surveyDose = new KeyValuePair<string, int>("Dose", 0);
        private readonly KeyValuePair<string, int> surveyMeanEnergy = new KeyValuePair<string, int>("MeanEnergy", 24);
        private readonly KeyValuePair<string, int> surveyExposureTime = new KeyValuePair<string, int>("ExposureTime", 6);
        private readonly KeyValuePair<string, int> surveyMetadata = new KeyValuePair<string, int>("Metadata", 8);

        /// <summary>
        /// Used only for Volt detectors, which get the X2 row layout.
        /// </summary>
        private X2FormatRowLogic x2FormatRowLogic = new X2FormatRowLogic();

        /// <summary>
        /// Leaves columnOrders empty, so GetRowValues works from this instance only for Volt
        /// detectors.
        /// </summary>
        public XiViewExportLogic()
        {
        }

        public XiViewExportLogic(
            SpreadsheetWrapper spreadsheetWrapper, 
            SpreadsheetModel spreadsheetModel)
            : base(spreadsheetWrapper, spreadsheetModel)
        {
            // These assignments set the same values as the field initializers. The tables below
            // are built from these fields, so a changed offset must be changed in both places to
            // stay consistent.
            this.columnOrders = new Dictionary<string, IDictionary<string, int>>();
            this.masTubeAmpereSeconds = new KeyValuePair<string, int>("TubeMas", 0);
            this.masTubeCurrent = new KeyValuePair<string, int>("TubeCurrent", 2);
            this.masTubeMasPerPulse = new KeyValuePair<string, int>("TubeMasPerPulse", 4);
            this.masExposureTime = new KeyValuePair<string, int>("ExposureTime", 6);
            this.masPulses = new KeyValuePair<string, int>("Pulses", 8);
            this.masMetadata = new KeyValuePair<string, int>(metadataKey, 10);
            this.masPulseRate = new KeyValuePair<string, int>("PulseRate", 24);
            this.rfTubeVoltage = new KeyValuePair<string, int>("Kvp", 0);
            this.rfDose = new KeyValuePair<string, int>("Dose", 2);
            this.rfDoseRate = new KeyValuePair<string, int>("DoseRate", 4);
            this.rfExposureTime = new KeyValuePair<string, int>("ExposureTime", 6);
            this.rfPulses = new KeyValuePair<string, int>("Pulses", 8);
            this.rfPulseRate = new KeyValuePair<string, int>("PulseRate", 12);
            this.rfDosePerPulse = new KeyValuePair<string, int>("DosePerPulse", 14);
            this.rfHalfValueLayer = new KeyValuePair<string, int>("Hvl", 16);
            this.rfMetadata = new KeyValuePair<string, int>(metadataKey, 20);
            this.rfTotalFiltration = new KeyValuePair<string, int>("Tf", 34);
            this.ctDoseRate = new KeyValuePair<string, int>("DoseRate", 18);
            this.ctExposureTime = new KeyValuePair<string, int>("ExposureTime", 20);
            this.ctDoseLengthProduct = new KeyValuePair<string, int>("DoseLengthProduct", 0);
            this.ctDose = new KeyValuePair<string, int>("Dose", 22);
            this.ctTemperature = new KeyValuePair<string, int>("Temperature", 2);
            this.ctPressure = new KeyValuePair<string, int>("Pressure", 4);
            this.ctMetadata = new KeyValuePair<string, int>(metadataKey, 6);
            this.lightLuminance = new KeyValuePair<string, int>("Luminance", 4);
            this.lightIlluminance = new KeyValuePair<string, int>("Illuminance", 0);
            this.lightMetadata = new KeyValuePair<string, int>(metadataKey, 10);
            this.surveyDoseRatePeak = new KeyValuePair<string, int>("DoseRatePeak", 2);
            this.surveyDoseRate = new KeyValuePair<string, int>("DoseRate", 4);
            this.surveyDose = new KeyValuePair<string, int>("Dose", 0);
            this.surveyMeanEnergy = new KeyValuePair<string, int>("MeanEnergy", 24);
            this.surveyExposureTime = new KeyValuePair<string, int>("ExposureTime", 6);
            this.surveyMetadata = new KeyValuePair<string, int>(metadataKey, 8);
            this.x2FormatRowLogic = new X2FormatRowLogic();
            // Each Add method inserts one sensor key into columnOrders; calling any of them twice
            // would throw on the duplicate key.
            this.AddMasColumnOrders();
            this.AddRfColumnOrders();
            this.AddMamColumnOrders();
            this.AddCtColumnOrders();
            this.AddLightColumnOrders();
            this.AddSurveyColumnOrders();
        }

        /// <summary>
        /// Insertion order does not matter, because lookups go by key and the column comes from
        /// each pair's value.
        /// </summary>
        private void AddMasColumnOrders()
        {
            this.columnOrders.Add(XiViewExportLogic.masKey, new Dictionary<string, int>());
            this.columnOrders[XiViewExportLogic.masKey].Add(this.masTubeCurrent);
            this.columnOrders[XiViewExportLogic.masKey].Add(this.masTubeMasPerPulse);
            this.columnOrders[XiViewExportLogic.masKey].Add(this.masTubeAmpereSeconds);
            this.columnOrders[XiViewExportLogic.masKey].Add(this.masExposureTime);
            this.columnOrders[XiViewExportLogic.masKey].Add(this.masPulses);
            this.columnOrders[XiViewExportLogic.masKey].Add(this.masMetadata);
            this.columnOrders[XiViewExportLogic.masKey].Add(this.masPulseRate);
        }

        private void AddRfColumnOrders()
        {
            this.columnOrders.Add(XiViewExportLogic.rfKey, new Dictionary<string, int>());
            this.columnOrders[XiViewExportLogic.rfKey].Add(this.rfTubeVoltage);
            this.columnOrders[XiViewExportLogic.rfKey].Add(this.rfDose);
            this.columnOrders[XiViewExportLogic.rfKey].Add(this.rfDoseRate);
            this.columnOrders[XiViewExportLogic.rfKey].Add(this.rfExposureTime);
            this.columnOrders[XiViewExportLogic.rfKey].Add(this.rfPulses);
            this.columnOrders[XiViewExportLogic.rfKey].Add(this.rfPulseRate);
            this.columnOrders[XiViewExportLogic.rfKey].Add(this.rfDosePerPulse);
            this.columnOrders[XiViewExportLogic.rfKey].Add(this.rfHalfValueLayer);
            this.columnOrders[XiViewExportLogic.rfKey].Add(this.rfMetadata);
            this.columnOrders[XiViewExportLogic.rfKey].Add(this.rfTotalFiltration);
        }

        /// <summary>
        /// Mam reuses the RF pairs, so Mam and RF rows share column positions, but Mam has no
        /// total-filtration column.
        /// </summary>
        private void AddMamColumnOrders()
        {
            this.columnOrders.Add(XiViewExportLogic.mamKey, new Dictionary<string, int>());
            this.columnOrders[XiViewExportLogic.mamKey].Add(this.rfTubeVoltage);
            this.columnOrders[XiViewExportLogic.mamKey].Add(this.rfDose);
            this.columnOrders[XiViewExportLogic.mamKey].Add(this.rfDoseRate);
            this.columnOrders[XiViewExportLogic.mamKey].Add(this.rfExposureTime);
            this.columnOrders[XiViewExportLogic.mamKey].Add(this.rfPulses);
            this.columnOrders[XiViewExportLogic.mamKey].Add(this.rfPulseRate);
            this.columnOrders[XiViewExportLogic.mamKey].Add(this.rfDosePerPulse);
            this.columnOrders[XiViewExportLogic.mamKey].Add(this.rfMetadata);
            this.columnOrders[XiViewExportLogic.mamKey].Add(this.rfHalfValueLayer);
        }

        /// <summary>
        /// A CT table without TubeCurrent, TubeMas or TubeMasPerPulse relies on the fallback
        /// offsets in GetColumnOffset for those keys.
        /// </summary>
        private void AddCtColumnOrders()
        {
            this.columnOrders.Add(XiViewExportLogic.ctKey, new Dictionary<string, int>());
            this.columnOrders[XiViewExportLogic.ctKey].Add(this.ctDose);
            this.columnOrders[XiViewExportLogic.ctKey].Add(this.ctTemperature);
            this.columnOrders[XiViewExportLogic.ctKey].Add(this.ctPressure);
            this.columnOrders[XiViewExportLogic.ctKey].Add(this.ctMetadata);
            this.columnOrders[XiViewExportLogic.ctKey].Add(this.ctDoseRate);
            this.columnOrders[XiViewExportLogic.ctKey].Add(this.ctExposureTime);
            this.columnOrders[XiViewExportLogic.ctKey].Add(this.ctDoseLengthProduct);
        }

        private void AddLightColumnOrders()
        {
            this.columnOrders.Add(XiViewExportLogic.lightKey, new Dictionary<string, int>());
            this.columnOrders[XiViewExportLogic.lightKey].Add(this.lightIlluminance);
            this.columnOrders[XiViewExportLogic.lightKey].Add(this.lightLuminance);
            this.columnOrders[XiViewExportLogic.lightKey].Add(this.lightMetadata);
        }

        private void AddSurveyColumnOrders()
        {
            this.columnOrders.Add(XiViewExportLogic.surveyKey, new Dictionary<string, int>());
            this.columnOrders[XiViewExportLogic.surveyKey].Add(this.surveyDose);
            this.columnOrders[XiViewExportLogic.surveyKey].Add(this.surveyDoseRatePeak);
            this.columnOrders[XiViewExportLogic.surveyKey].Add(this.surveyDoseRate);
            this.columnOrders[XiViewExportLogic.surveyKey].Add(this.surveyExposureTime);
            this.columnOrders[XiViewExportLogic.surveyKey].Add(this.surveyMeanEnergy);
            this.columnOrders[XiViewExportLogic.surveyKey].Add(this.surveyMetadata);
        }

        /// <summary>
        /// Called by the base class once per row. It returns cell descriptions with offsets
        /// relative to the given cell rather than writing to the sheet itself.
        /// </summary>
        protected override List<ICellDataFormat> GetRowValues(IMeasurement measurement, ExcelCell cell)
        {
            // Exact match only: a key that merely starts with "Volt" is not handled here and fails
            // later in GetSensorType.
            if (measurement.DetectorKey == XiViewExportLogic.voltKey)
            {
                var panelLayout = this.GetPanelLayout(measurement.DetectorKey);

                if (panelLayout == null)
                {
                    throw new ApplicationException(Strings.ExcelExport_NoPanelLayout);
                }

                return this.x2FormatRowLogic.GetRowValues(measurement, cell, panelLayout, this.CommentCells);
            }

            var rowValues = new List<ICellDataFormat>();

            // Any measurement not marked Completed gives an empty row, so no values, metadata or
            // comment are written for it.
            if (measurement.Type != MeasurementType.Completed)
            {
                return rowValues;
            }

            // This throws NotSupportedException for an unknown detector family, which aborts the
            // row before any cell is built.
            var sensorType = GetSensorType(measurement);

            foreach (var item in measurement.UnscaledValues)
            {
                AddMeasurementData(item, sensorType, rowValues, cell);
            }

            // For CT sensors this adds Temperature and Pressure at offsets 2 and 4. For other
            // sensors those keys are missing from the table, so the values are skipped.
            foreach (var item in GetCtFieldsFromMetaData(measurement))
            {
                AddMeasurementData(item, sensorType, rowValues, cell);
            }

            // Metadata goes last; its settings take as many columns as there are settings,
            // starting from the table's metadata offset.
            AddMetadata(sensorType, rowValues, measurement, cell);

            return rowValues;
        }

        /// <summary>
        /// The checks run in order and the first match wins. A key starting with "Dent" is exported
        /// as RF. Mas is matched by suffix, so a key like "RfMas" is still RF because the Rf prefix
        /// is tested first.
        /// </summary>
        private static string GetSensorType(IMeasurement measurement)
        {
            string detectorKey = measurement.DetectorKey;
            if (detectorKey.StartsWith(XiViewExportLogic.rfKey))
            {
                return XiViewExportLogic.rfKey;
            }
            if (detectorKey.StartsWith(XiViewExportLogic.dentKey))
            {
                return XiViewExportLogic.rfKey;
            }
            if (detectorKey.StartsWith(XiViewExportLogic.mamKey))
            {
                return XiViewExportLogic.mamKey;
            }
            if (detectorKey.EndsWith(XiViewExportLogic.masKey))
            {
                return XiViewExportLogic.masKey;
            }
            if (detectorKey.StartsWith(XiViewExportLogic.ctKey))
            {
                return XiViewExportLogic.ctKey;
            }
            if (detectorKey.StartsWith(XiViewExportLogic.lightKey))
            {
                return XiViewExportLogic.lightKey;
            }
            if (detectorKey.StartsWith(XiViewExportLogic.surveyKey))
            {
                return XiViewExportLogic.surveyKey;
            }
            // No matching prefix or suffix means there is no column table to use for this
            // measurement.
            throw new NotSupportedException("cannot define sensor type used for column orders");
        }

        /// <summary>
        /// Adds two cells, value or error then unit, at the offset found for the item's key. Items
        /// with no column are dropped silently.
        /// </summary>
        private void AddMeasurementData(MeasurementValue item, string sensor, ICollection<ICellDataFormat> rowItems, ExcelCell startCell)
        {
            int columnOffset = this.GetColumnOffset(sensor, item);

            if (columnOffset == -1)
            {
                return;
            }

            // For Mas sensors, TubeCurrent is written both at its table offset (2) and again at
            // columns 22 and 23.
            AddTubeCurrentColumnForMas(sensor, item, rowItems, startCell);

            // An empty error key means a valid reading. Otherwise the error key text replaces the
            // number and the unit is still written next to it.
            if (string.IsNullOrEmpty(item.Error.Key))
            {
                // For CT rows the value and unit come from PrefixForDoseLengthProduct, whose
                // result array holds the value at index 0 and the unit at index 1. It is called
                // separately for each cell.
                rowItems.Add(new CellNumberFormat(startCell, columnOffset, 0, sensor == XiViewExportLogic.ctKey ? (decimal?)PrefixForDoseLengthProduct.ChangePrefixForDoseLengthProduct(item, this.ctDoseLengthProduct.Key)[0] : item.Value));
                rowItems.Add(new CellDataFormat(startCell, columnOffset + 1, 0, sensor == XiViewExportLogic.ctKey ? (string)PrefixForDoseLengthProduct.ChangePrefixForDoseLengthProduct(item, this.ctDoseLengthProduct.Key)[1] : item.Unit));
                return;
            }

            rowItems.Add(new CellDataFormat(startCell, columnOffset, 0, String.Format("{0}", item.Error.Key)));
            rowItems.Add(new CellDataFormat(startCell, columnOffset + 1, 0, sensor == XiViewExportLogic.ctKey ? (string)PrefixForDoseLengthProduct.ChangePrefixForDoseLengthProduct(item, this.ctDoseLengthProduct.Key)[1] : item.Unit));
        }

        /// <summary>
        /// Looks up the key in the sensor's table first. Three tube keys have fixed fallback
        /// columns for sensors whose table lacks them, and any other unknown key gives -1. Example:
        /// RF TubeMas is absent from the RF table and resolves to 18.
        /// </summary>
        private int GetColumnOffset(string sensor, MeasurementValue item)
        {
            string key = item.Key;

            // RD-635: handle different keys from Protocol for DoseRate on TQP/SP
            if ((key == "DoseRate") && (sensor == "Survey") && item.Unit.Contains("^"))
            {
                key = "DoseRatePeak";
            }

            // Indexing columnOrders by sensor throws KeyNotFoundException if the sensor family was
            // never added.
            int columnOrder;
            if (this.columnOrders[sensor].TryGetValue(key, out columnOrder))
            {
                return columnOrder;
            }

            if (key.Equals("TubeCurrent"))
            {
                columnOrder = 32;
            }
            else if (key.Equals("TubeMas"))
            {
                columnOrder = 18;
            }
            else if (key.Equals("TubeMasPerPulse"))
            {
                columnOrder = 36;
            }
            else
            {
                // The caller treats -1 as "no column for this value".
                columnOrder = -1;
            }

            return columnOrder;
        }

        /// <summary>
        /// Only for a Mas sensor's TubeCurrent item. The value and unit go to fixed absolute
        /// offsets 22 and 23, whatever the error state of the item.
        /// </summary>
        private static void AddTubeCurrentColumnForMas(string sensor, MeasurementValue item, ICollection<ICellDataFormat> rowItems, ExcelCell startCell)
        {
            if (!sensor.Equals(XiViewExportLogic.masKey) || !item.Key.Equals("TubeCurrent"))
            {
                return;
            }

            // add up value and unit as appending columns
            rowItems.Add(new CellNumberFormat(startCell, 22, 0, item.Value));
            // Unlike AddMeasurementData, this writes the raw value even when the item carries an
            // error key.
            rowItems.Add(new CellDataFormat(startCell, 23, 0, item.Unit));
        }

        /// <summary>
        /// Writes consecutive columns from the metadata offset. Example for RF (offset 20): number
        /// at 20, serial numbers at 21, date at 22, time at 23, settings from 24. With two settings
        /// they fill 24 and 25 and the comment goes to 26.
        /// </summary>
        private void AddMetadata(string sensor, List<ICellDataFormat> rowValues, IMeasurement measurement, ExcelCell cell)
        {
            int columnOffset;
            // Every table built in the constructor has a metadata entry, so this early return
            // applies only to a table without one.
            if (!this.columnOrders[sensor].TryGetValue(XiViewExportLogic.metadataKey, out columnOffset))
            {
                return;
            }

            rowValues.Add(new CellDataFormat(cell, columnOffset++, 0, measurement.Number.ToString() ?? ""));
            rowValues.Add(new CellDataFormat(cell, columnOffset++, 0, GetFormattedSerialNumbers(measurement)));

            // date and time
            rowValues.Add(new CellDataFormat(cell, columnOffset++, 0, measurement.DateTime.ToString("d", CultureInfo.InvariantCulture)));
            // The date uses invariant culture but the time uses the current culture's long time
            // pattern, so the time text depends on the machine's culture.
            rowValues.Add(new CellDataFormat(cell, columnOffset++, 0, measurement.DateTime.ToString("T")));

            // settings
            foreach (var item in measurement.Settings)
            {
                // Each setting takes one column as "key:value", so the number of settings moves
                // the comment column.
                rowValues.Add(new CellDataFormat(cell, columnOffset++, 0, item.Key + ":" + item.Value));
            }

            // errors and comments
            string commentString = (string.IsNullOrEmpty(measurement.DisplayError) ? measurement.Comment : measurement.DisplayError + Environment.NewLine + measurement.Comment);
            // DisplayError, when present, comes first with a line break before the comment. If
            // both are empty, no comment cell is written or registered.
            if (string.IsNullOrEmpty(commentString))
            {
                return;
            }

            var comment = new CellDataFormat(cell, columnOffset, 0, commentString);
            rowValues.Add(comment);
            // The registered cell is absolute, row and start column plus offset, while the cell
            // description uses the relative offset.
            this.CommentCells.Add(new ExcelCell(cell.Row, cell.Column + columnOffset));
        }

        /// <summary>
        /// Returns an empty list when the metadata has no CT device. Temperature or pressure are
        /// left out when their metadata entry is null or has fewer than two space-separated parts.
        /// </summary>
        private static IEnumerable<MeasurementValue> GetCtFieldsFromMetaData(IMeasurement measurement)
        {
            var values = new List<MeasurementValue>();

            // The parser is queried with the "Ct" key whatever the sensor family, so non-CT
            // measurements can yield values here too; they are then dropped by the column lookup.
            var ctDevice = X2MetaDataParser.GetSensorDeviceInfo(XiViewExportLogic.ctKey, measurement.Metadata);
            if (ctDevice == null)
            {
                return values;
            }

            CreateFieldFromMetaData("Temperature", ctDevice.Temperature, values);
            CreateFieldFromMetaData("Pressure", ctDevice.Pressure, values);
            return values;
        }

        /// <summary>
        /// Expects text of the form "number unit" and adds one value to the list, using the entry's
        /// name, the given field key, the unit word and the parsed number.
        /// </summary>
        protected static void CreateFieldFromMetaData(string fieldKey, Metadata metadata, List<MeasurementValue> values)
        {
            if (metadata == null)
            {
                return;
            }

            // Splitting on single spaces means extra spaces create empty parts. With "21,5 °C",
            // the number is parsed from "21,5" and the unit is "°C".
            string[] splittedResult = metadata.Text.Split(' ');
            if (splittedResult.Length < 2)
            {
                return;
            }

            decimal parsedValue = 0;
            // A comma is turned into a dot before parsing with invariant culture, so "21,5"
            // becomes 21.5. A text with both separators, such as "1,013.25", becomes "1.013.25"
            // and fails. A failed parse still adds the value, but with a null number.
            var value = decimal.TryParse(
                splittedResult[0].Replace(',', '.'),
                NumberStyles.Number,
                CultureInfo.InvariantCulture,
                out parsedValue) ? parsedValue : default(Decimal?);

            // Only the second part is kept as the unit, so anything after a further space is
            // dropped.
            var displayUnit = splittedResult[1];

            values.Add(new MeasurementValue(metadata.Name, fieldKey, displayUnit, value));
        }

        /// <summary>
        /// Builds "base / sensor" from the serial numbers in the measurement metadata. A missing
        /// base unit gives an empty base part, and if no usable sensor remains the base serial
        /// fills both parts.
        /// </summary>
        private static string GetFormattedSerialNumbers(IMeasurement measurement)
        {
            var baseUnitSerialNumber = string.Empty;
            var baseUnit = X2MetaDataParser.BaseUnit(measurement.Metadata);
            if (baseUnit != null && baseUnit.SerialNumber != null)
            {
                baseUnitSerialNumber = baseUnit.SerialNumber;
            }

            var sensors = X2MetaDataParser.Sensors(measurement.Metadata);
            if (sensors != null)
            {
                // SkipWhile drops only leading devices whose serial is empty or equals the base
                // unit's. Example: base "A1" and sensors A1, blank, B2, C3 leave B2 and C3, so B2
                // is used. A blank serial after B2 would stay in the list.
                sensors = sensors
                    .SkipWhile(device => device.SerialNumber == baseUnitSerialNumber || string.IsNullOrEmpty(device.SerialNumber))
                    .ToList();
            }

            // Example: base "A1" with only sensor A1 gives "A1 / A1".
            var sensorSerialNumber = sensors == null || sensors.Count == 0 ? baseUnitSerialNumber : sensors.First().SerialNumber;

            return string.Format("{0} / {1}", baseUnitSerialNumber, sensorSerialNumber);
        }
    }
}
