/*
 * Builds one Excel row for a measurement from a caller-chosen list of column keys, overriding the
 * row step of ExcelExportLogic. The constructor fixes the key list and the unit layout once, and
 * GetRowValues walks the keys in order so that the cells come out in the selected column order.
 * Fixed keys such as sensor, settings, comments, serial numbers, number, date, time and
 * calibration date fill one column each. Any other key is looked up as a measured value and takes
 * one column, or two when units go in their own column. The static helpers read serial numbers and
 * calibration dates from the measurement metadata.
 */
using OfficeApplication.MSExcel;
using Seldanor.View.Domain.Session;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Seldanor.View.Domain.ExcelConnection
{
    class CustomExportLogic : ExcelExportLogic
    {
        /// <summary>
        /// Column keys in export order; fixed keys and measured-value keys can be mixed.
        /// </summary>
        private readonly IEnumerable<string> myCustomToExportKeys;
        private readonly UnitsExcelExport myUnitsExcelExport;

        /// <summary>
        /// Running column index within the current row, advanced by one for every cell added.
        /// </summary>
        private int myColumnOffset;

        public CustomExportLogic(SpreadsheetWrapper spreadsheetWrapper, SpreadsheetModel spreadsheetModel, IEnumerable<string> columnsToExportKeys, UnitsExcelExport unitsExcelExport)
            : base(spreadsheetWrapper, spreadsheetModel)
        {
            // If noting was selected
            if (columnsToExportKeys == null)
            {
                // With nothing selected, rows come out empty, and UnitsInColumns is forced so that
                // the NoSelected check below cannot throw for this case.
                columnsToExportKeys = new string[0];
                unitsExcelExport = UnitsExcelExport.UnitsInColumns;
            }

            // Validate arguments
            if (unitsExcelExport == UnitsExcelExport.NoSelected)
                throw new ArgumentException("UnitsExcelExport.NoSelected");

            this.myUnitsExcelExport = unitsExcelExport;
            this.myCustomToExportKeys = columnsToExportKeys;
        }

        /// <summary>Get a row of cell values from a IMeasurement, add empty space cells if the measurement value is null</summary>
        protected override List<ICellDataFormat> GetRowValues(IMeasurement measurement, ExcelCell cell)
        {
            // The column offset must be reset for each row
            this.myColumnOffset = 0;

            // Cells are positioned relative to the row's starting cell by column offset, so their
            // order here matches the key order.
            var excelValues = new List<ICellDataFormat>();
            if (myCustomToExportKeys == null) return excelValues;
            foreach (var customToExportKey in myCustomToExportKeys)
            {
                if (customToExportKey == CustomExportItemHelpers.EmptyColumnKey)
                {
                    excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, string.Empty));
                    continue;
                }
                else if (customToExportKey == CustomExportItemHelpers.SensorKey)
                {
                    excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, measurement.DetectorName));
                    continue;
                }
                else if (customToExportKey == CustomExportItemHelpers.SettingsKey)
                {
                    // Settings become "key: value" pairs joined by "; ", e.g. {kV=80, mA=10} gives
                    // "kV: 80; mA: 10".
                    excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, string.Join("; ", measurement.Settings.Select(it => string.Format(it.Key + @": " + it.Value)))));
                    continue;
                }
                else if (customToExportKey == CustomExportItemHelpers.CommentsKey)
                {
                    // A display error, when present, goes on its own line above the comment.
                    excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, string.IsNullOrEmpty(measurement.DisplayError) ? measurement.Comment : measurement.DisplayError + Environment.NewLine + measurement.Comment));
                    continue;
                }
                else if (customToExportKey == CustomExportItemHelpers.SerialnumberBaseUnitKey)
                {
                    excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, GetDeviceSerialNo(measurement)));
                    continue;
                }
                else if (customToExportKey == CustomExportItemHelpers.SerialnumberSensorKey)
                {
                    // The base unit serial is passed as the default, so the first sensor with a
                    // different serial is shown, or the base unit serial if there is none.
                    excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, GetSensorSerialNo(measurement, GetDeviceSerialNo(measurement))));
                    continue;
                }
                else if (customToExportKey == CustomExportItemHelpers.MeasurmentNumberKey)
                {
                    excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, measurement.Number.ToString()));
                    continue;
                }
                else if (customToExportKey == CustomExportItemHelpers.MeasurementDateKey)
                {
                    // The "d" format with the invariant culture gives a fixed MM/dd/yyyy date,
                    // e.g. 03/07/2021.
                    excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, measurement.DateTime.ToString("d", CultureInfo.InvariantCulture)));
                    continue;
                }
                else if (customToExportKey == CustomExportItemHelpers.MeasurementTimeKey)
                {
                    // Unlike the date, the short time string follows the current culture.
                    excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, measurement.DateTime.ToShortTimeString()));
                    continue;
                }
                else if (customToExportKey == CustomExportItemHelpers.CalibrationDateKey)
                {
                    excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, GetSensorCalibrationDate(measurement)));
                    continue;
                }
                
                // Any key not handled above is matched exactly against the unscaled value keys; a
                // missing value yields null.
                var measureValue = measurement.UnscaledValues.FirstOrDefault(it => it.Key == customToExportKey);
                if (measureValue == null)
                {
                    // A missing value still takes its columns so that later columns stay aligned
                    // with rows that do have the value.
                    excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, string.Empty));
                    if (myUnitsExcelExport == UnitsExcelExport.UnitsInColumns)
                        excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, string.Empty));
                }
                else
                {
                    // Without an error key the value is written as a number; otherwise the error
                    // key text takes its place.
                    if (string.IsNullOrEmpty(measureValue.Error.Key))
                    {
                        // For detector keys starting with "Ct", a DoseLengthProduct value is
                        // divided by 1000 (e.g. 2500 becomes 2.5); other values keep their raw
                        // number.
                        excelValues.Add(new CellNumberFormat(cell, myColumnOffset++, 0,
                            measurement.DetectorKey.StartsWith("Ct")
                                ? (decimal?)PrefixForDoseLengthProduct.ChangePrefixForDoseLengthProduct(measureValue,
                                    "DoseLengthProduct")[0]
                                : measureValue.Value));
                    }
                    else
                        excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0, string.Format(@"{0}", measureValue.Error.Key)));

                    // The unit follows the same Ct conversion, so a converted value is labelled
                    // "Gycm".
                    if (myUnitsExcelExport == UnitsExcelExport.UnitsInColumns)
                    {
                        excelValues.Add(new CellDataFormat(cell, myColumnOffset++, 0,
                            measurement.DetectorKey.StartsWith("Ct")
                                ? (string)PrefixForDoseLengthProduct.ChangePrefixForDoseLengthProduct(measureValue,
                                    "DoseLengthProduct")[1]
                                : measureValue.Unit));
                    }
                }
            }
            return excelValues;
        }

        /// <summary>
        /// Gives an empty string when the base unit info or its serial number is null.
        /// </summary>
        private static string GetDeviceSerialNo(IMeasurement measurement)
        {
            var deviceInfo = X2MetaDataParser.BaseUnit(measurement.Metadata);
            return deviceInfo?.SerialNumber != null ? deviceInfo.SerialNumber : string.Empty;
        }

        /// <summary>
        /// Returns the serial of the first sensor whose serial differs from defaultValue, or
        /// defaultValue when the metadata has no sensors or none differs.
        /// </summary>
        private static string GetSensorSerialNo(IMeasurement measurement, string defaultValue)
        {
            DeviceInfo selectedSensor = null;
            var sensors = X2MetaDataParser.Sensors(measurement.Metadata);

            if (sensors != null)
            {
                selectedSensor = sensors.FirstOrDefault(it => it.SerialNumber != defaultValue);
            }

            return selectedSensor == null ? defaultValue : selectedSensor.SerialNumber;
        }

        /// <summary>
        /// Joins the calibration dates of all sensors with "; ", giving an empty string when the
        /// metadata has no sensor list.
        /// </summary>
        private static string GetSensorCalibrationDate(IMeasurement measurement)
        {
            var sensors = X2MetaDataParser.Sensors(measurement.Metadata);
            return sensors == null
                ? string.Empty
                : string.Format(string.Join("; ", sensors.Select(it => it.CalibrationDate))) + "";
        }
    }
}
