/*
 * Builds one Excel row for a measurement in a fixed layout. The columns run as index, sensor
 * label, date and time, then a value and unit pair for each panel layout key. After those come the
 * formatted serial number, one column per setting, an optional comment and, for recognised
 * detector types, calibration factors. GetRowValues stores the measurement, start cell and layout
 * in instance fields, and each helper advances the shared columnOffset. Because of that, the
 * helpers must run in the order shown, and Destroy clears the fields afterwards. Comment cell
 * positions are appended to the caller's list.
 */
using Seldanor.View.Domain.Extensions;
using Seldanor.View.Domain.Session;
using System;
using System.Collections.Generic;
using System.Globalization;
using OfficeApplication.MSExcel;
using System.Linq;
using R1Sdk.Models;
using MeasurementValue = Seldanor.View.Domain.Session.MeasurementValue;

namespace Seldanor.View.Domain.ExcelConnection
{
    internal partial class X2FormatRowLogic
    {
        /// <summary>
        /// Maps lowercase substrings of a detector key to display labels, and its keys also decide
        /// whether the serial number shows both device and sensor.
        /// </summary>
        static readonly Dictionary<string, string> sensors = new Dictionary<string, string>()
        {
            { "rf", "R/F" },
            { "mam", "MAM" },
            { "mas", "mAs" },
            { "ct", "CT" },
            { "light", "Light" },
            { "survey", "Survey" }
        };

        private PanelLayout layout;
        private IMeasurement measurement;
        private int columnOffset;
        private ExcelCell cell;
        private List<ExcelCell> commentCells;

        /// <summary>
        /// Fields are set before any helper runs because the helpers read them; the order of the
        /// AddRange calls fixes the column order.
        /// </summary>
        internal List<ICellDataFormat> GetRowValues(IMeasurement aMeasurement, ExcelCell atCell, PanelLayout inLayout, List<ExcelCell> inCommentCells)
        {
            layout = inLayout;
            commentCells = inCommentCells;
            measurement = aMeasurement;
            cell = atCell;
            columnOffset = 0;

            List<ICellDataFormat> result = new List<ICellDataFormat>();

            var sensorKey = GetUsedSensorsAsString(aMeasurement.DetectorKey, aMeasurement.DetectorName);

            result.AddRange(GetIndexSensorDateCells(sensorKey));
            result.AddRange(GetMeasurementDataCells());
            result.AddRange(GetMeasurementSettingCells());
            result.AddRange(GetR1CalibrationDataCells());

            Destroy();
            return result;
        }

        private IEnumerable<ICellDataFormat> GetR1CalibrationDataCells()
        {
            var cells = new List<ICellDataFormat>();
            // Calibration columns are added only when the detector key parses, ignoring case, as a
            // LidType name.
            if (!Enum.TryParse(measurement.DetectorKey, true, out LidType lidType))
                return cells;

            // Only the first metadata entry is read for calibration factors; without one, no
            // columns are added.
            var calibrationFactorsMetadata = measurement?.Metadata?.Data?.FirstOrDefault();

            if (calibrationFactorsMetadata == null)
                return cells;

            cells.Add(new CellNumberFormat(cell, columnOffset++, 0, calibrationFactorsMetadata.Data.GetCalibrationFactorValue("GmCfPercent")));
            cells.Add(new CellNumberFormat(cell, columnOffset++, 0, calibrationFactorsMetadata.Data.GetCalibrationFactorValue("SsCfPercent")));
            // The calibration date is written as text, or left empty when there is no "CfDate"
            // entry.
            cells.Add(new CellDataFormat(cell, columnOffset++, 0, calibrationFactorsMetadata.Data?.FirstOrDefault(r => r.Key == "CfDate")?.Text ?? string.Empty));

            return cells;
        }

        /// <summary>
        /// Collects the label of every dictionary key found as a substring of the lowercased key,
        /// in dictionary enumeration order, joined by " - " (e.g. "RfMas" gives "R/F - mAs"). It
        /// falls back to detectorName, and then to the lowercased key.
        /// </summary>
        private static string GetUsedSensorsAsString(string sensorKey, string detectorName)
        {
            string usedSensors = "";

            sensorKey = sensorKey.ToLower();
            foreach (string sensor in sensors.Keys)
            {
                if (sensorKey.Contains(sensor))
                {
                    usedSensors += usedSensors.Length == 0 ? sensors[sensor] : " - " + sensors[sensor];
                }
            }

            if (string.IsNullOrEmpty(usedSensors))
            {
                usedSensors = detectorName;
            }

            return string.IsNullOrEmpty(usedSensors) ? sensorKey : usedSensors;
        }

        private IEnumerable<ICellDataFormat> GetIndexSensorDateCells(string sensorKey)
        {
            var result = new List<ICellDataFormat>();

            // The invariant "d" format gives MM/dd/yyyy; the TimeSpan string is hh:mm:ss, with
            // seven fraction digits when the time has a fractional part.
            var stringDate = measurement.DateTime.Date.ToString("d", CultureInfo.InvariantCulture);
            var stringTime = measurement.DateTime.TimeOfDay.ToString();

            result.Add(new CellNumberFormat(cell, columnOffset++, 0, measurement.Number));
            result.Add(new CellDataFormat(cell, columnOffset++, 0, sensorKey));
            result.Add(new CellDataFormat(cell, columnOffset++, 0, stringDate));
            result.Add(new CellDataFormat(cell, columnOffset++, 0, stringTime));

            return result;
        }

        private IEnumerable<ICellDataFormat> GetMeasurementDataCells()
        {
            var result = new List<ICellDataFormat>();

            // Empty layout keys are skipped without using columns, while every other key always
            // takes two columns (value and unit) so columns line up across rows.
            foreach (string layoutKey in layout.ExpandedKeys)
            {
                if (string.IsNullOrEmpty(layoutKey))
                    continue;

                var unscaledValue = GetUnscaledValue(layoutKey);

                if (unscaledValue == null)
                {
                    result.Add(new CellDataFormat(cell, columnOffset++, 0, string.Empty));
                    result.Add(new CellDataFormat(cell, columnOffset++, 0, string.Empty));
                }
                else if (string.IsNullOrEmpty(unscaledValue.Error.Key))
                {
                    result.Add(new CellNumberFormat(cell, columnOffset++, 0, unscaledValue.Value));
                    result.Add(new CellDataFormat(cell, columnOffset++, 0, unscaledValue.Unit));
                }
                else
                {
                    result.Add(new CellDataFormat(cell, columnOffset++, 0, string.Format(@"{0}", unscaledValue.Error.Key)));
                    result.Add(new CellDataFormat(cell, columnOffset++, 0, unscaledValue.Unit));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first unscaled value belonging to the layout key, or null when none does.
        /// </summary>
        private MeasurementValue GetUnscaledValue(string layoutKey)
        {
            foreach (var unscaledValue in measurement.UnscaledValues)
            {
                if (unscaledValue.IsBelongingToPanelLayoutKey(layoutKey))
                {
                    return unscaledValue;
                }
            }

            return null;
        }

        private IEnumerable<ICellDataFormat> GetMeasurementSettingCells()
        {
            var result = new List<ICellDataFormat>();

            result.Add(new CellDataFormat(cell, columnOffset++, 0, GetFormattedSerialNo(measurement)));

            // Each setting gets its own column, so the comment's column position depends on how
            // many settings the measurement has.
            foreach (KeyValuePair<string, string> keyValue in measurement.Settings)
            {
                result.Add(new CellDataFormat(cell, columnOffset++, 0, keyValue.Key + @":" + keyValue.Value));
            }
            AddMeasurementComment(result);


            return result;
        }

        private void AddMeasurementComment(List<ICellDataFormat> cells)
        {
            // No comment cell is added when both the display error and the comment are empty.
            string commentStr = string.IsNullOrEmpty(measurement.DisplayError) ? measurement.Comment : measurement.DisplayError + Environment.NewLine + measurement.Comment;

            if (string.IsNullOrEmpty(commentStr)) return;

            var comment = new CellDataFormat(cell, columnOffset, 0, commentStr);

            cells.Add(comment);
            // The absolute cell position is recorded before columnOffset is incremented, so it
            // points at the comment cell just added.
            commentCells.Add(new ExcelCell(cell.Row, cell.Column + columnOffset++));
        }

        /// <summary>
        /// Returns only the device serial when the lowercased detector key is not itself a
        /// dictionary key and both serials match; otherwise "device / sensor", e.g. key "rf" with
        /// both "123" gives "123 / 123".
        /// </summary>
        public static string GetFormattedSerialNo(IMeasurement measurement)
        {
            var deviceSerialNo = GetDeviceSerialNo(measurement);

            var sensorSerialNo = GetSensorSerialNo(deviceSerialNo, measurement);

            if (!sensors.ContainsKey(measurement.DetectorKey.ToLower()) && deviceSerialNo == sensorSerialNo)
                return deviceSerialNo;

            return String.Format("{0} / {1}", deviceSerialNo, sensorSerialNo);
        }

        public static string GetDeviceSerialNo(IMeasurement measurement)
        {
            var deviceInfo = X2MetaDataParser.BaseUnit(measurement.Metadata);
            return (deviceInfo != null && deviceInfo.SerialNumber != null) ? deviceInfo.SerialNumber : string.Empty;
        }

        public static string GetSensorSerialNo(string defaultValue, IMeasurement measurement)
        {
            var sensors = X2MetaDataParser.Sensors(measurement.Metadata);

            if (sensors != null)
            {

                //select the first one which is different from BU SerialNo 
                //+ ignore the rest of sensor serial no 
                sensors = sensors.SkipWhile(device => device.SerialNumber == defaultValue || string.IsNullOrEmpty(device.SerialNumber)).ToList();
            }

            return (sensors == null || sensors.Count == 0) ? defaultValue : sensors.First().SerialNumber;
        }

        /// <summary>
        /// Clears the per-row state so that the next GetRowValues call starts at column zero with
        /// fresh references.
        /// </summary>
        private void Destroy()
        {
            layout = null;
            cell = null;
            measurement = null;
            columnOffset = 0;
        }
    }
}
