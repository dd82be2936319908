using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Seldanor.View.Domain.ExcelConnection;
using Seldanor.View.Domain.InstrumentCommunication;
using Seldanor.View.Domain.Properties;
using Seldanor.View.Domain.Session;

namespace Seldanor.View.Domain.FileIO
{
    /// <summary>
    /// This class deals with the writing of data to a csv file
    /// </summary>
    class CsvWriter
    {
        /// <summary>
        /// Writes one CSV block per session start date: a header row followed by one row per
        /// measurement, with setting and metadata columns appended after the comment column.
        /// Measurements are assumed to be ordered so that equal session start dates are adjacent.
        /// </summary>
        public static void WriteSession(string filename, Session.Session session)
        {
            var rows = new List<List<string>>();

            var headerRow = new List<string>();
            var sessionRows = new List<List<string>>();
            var collectedSettings = new Dictionary<string, List<string>>();
            var collectedMetaData = new Dictionary<string, List<string>>();

            for (int index = 0; index < session.Measurements.Count; index++)
            {
                var measurement = session.Measurements[index];

                // Assumes every measurement has a panel layout for its detector; with no match
                // FirstOrDefault returns null and ExpandedKeys throws. Empty keys are dropped so
                // they take no columns.
                var measurementValueKeys = session.PanelLayouts
                    .FirstOrDefault(it => it.DetectorKey == measurement.DetectorKey)
                    .ExpandedKeys
                    .Where(it => !string.IsNullOrEmpty(it)).ToList();
                // Four fixed columns (No, Sensor, Date, Time) plus a value and a unit column per
                // key, e.g. 3 keys give 3 * 2 + 4 = 10 cells.
                var sessionRow = Enumerable.Repeat(string.Empty, (measurementValueKeys.Count * 2) + 4).ToList();

                // Shallow copy the list
                var row = new List<string>(sessionRow);

                // A new session start date, or a layout with another key count than the block's
                // header (No to Time, the value columns, S/N and Comment), closes the current
                // block, so its collected settings and metadata are flushed before this
                // measurement starts a new header.
                if (index > 0 && (session.Measurements[index - 1].MeasurementContext.SessionStartDate != session.Measurements[index].MeasurementContext.SessionStartDate
                    || headerRow.Count != sessionRow.Count + 2))
                {
                    OrginizeCollectedData(ref collectedSettings, ref collectedMetaData, rows, ref sessionRows, ref headerRow);
                }

                // The header is built only once per block, from the first measurement's layout;
                // later rows in the same block have the same key count.
                if (!headerRow.Any())
                {
                    headerRow.AddRange(sessionRow);
                    headerRow[0] = "No";
                    headerRow[1] = "Sensor";
                    headerRow[2] = "Date";
                    headerRow[3] = "Time";
                    headerRow.Add("S/N");
                    headerRow.Add("Comment");
                }

                foreach (var measurementSetting in measurement.Settings)
                {
                    // Each setting key maps to a column whose list holds one value per row, so
                    // list index i matches sessionRows[i].
                    var item = collectedSettings.FirstOrDefault(it => it.Key == measurementSetting.Key);
                    if (item.Equals(default(KeyValuePair<string, List<string>>)))
                    {
                        // A key first seen in a later row gets empty cells for the rows before.
                        collectedSettings.Add(measurementSetting.Key, new List<string>(Enumerable.Repeat(string.Empty, sessionRows.Count))
                        {
                            measurementSetting.Value
                        });
                    }
                    else
                    {
                        item.Value.Add(measurementSetting.Value);
                    }
                }

                // Pads every list to this row, so a key missing from this measurement gets an
                // empty cell.
                NormalizeAddEmptySpace(collectedSettings, sessionRows.Count + 1);

                foreach (var metaData in measurement.Metadata.Data)
                {
                    foreach (var deviceMeasurementMeta in metaData.Data)
                    {
                        // The serial number is skipped here because it already has its own S/N
                        // column.
                        if (deviceMeasurementMeta.Key == "SerialNumber")
                        {
                            continue;
                        }
                        // Metadata columns are named by group and item name, so identical item
                        // names in different groups stay separate.
                        var key = string.Format(metaData.Name + " " + deviceMeasurementMeta.Name);
                        var item = collectedMetaData.FirstOrDefault(it => it.Key == key);
                        if (item.Equals(default(KeyValuePair<string, List<string>>)))
                        {
                            collectedMetaData.Add(key, new List<string>(Enumerable.Repeat(string.Empty, sessionRows.Count)) { deviceMeasurementMeta.Text });
                        }
                        else
                        {
                            item.Value.Add(deviceMeasurementMeta.Text);
                        }
                    }
                }

                NormalizeAddEmptySpace(collectedMetaData, sessionRows.Count + 1);

                row[0] = measurement.Number.ToString();
                row[1] = measurement.DetectorName;
                row[2] = measurement.DateTime.ToShortDateString();
                row[3] = measurement.DateTime.ToLongTimeString();

                for (var i = 0; i < measurementValueKeys.Count; ++i)
                {
                    var valueKey = measurementValueKeys[i];
                    var measurementValue = measurement.UnscaledValues.SingleOrDefault(it => it.Key == valueKey);
                    if (measurementValue == null)
                    {
                        continue;
                    }

                    // A header cell is filled only when some measurement has that value; keys with
                    // no value in any row keep an empty header.
                    headerRow[(i * 2) + 4] = measurementValue.Label;
                    row[(i * 2) + 4] =  measurementValue.Value == null ? "---" : measurementValue.Value.ToString();
                    row[((i * 2) + 1) + 4] = measurementValue.Unit ?? "---";
                }

                // Add serial number field
                string serialNo = X2FormatRowLogic.GetFormattedSerialNo(measurement);
                row.Add(string.IsNullOrEmpty(serialNo) ? string.Empty : serialNo);

                // Display error and comment are joined with a newline when both exist; the quoting
                // in DataToCsv keeps the line break inside one cell.
                string measComment = string.IsNullOrEmpty(measurement.DisplayError)
                    ? measurement.Comment
                    : string.IsNullOrEmpty(measurement.Comment) ? measurement.DisplayError : measurement.DisplayError + Environment.NewLine + measurement.Comment;
                row.Add(string.IsNullOrEmpty(measComment) ? string.Empty : measComment);

                sessionRows.Add(row);
            }

            // Flushes the last block; the loop only flushes when the date changes.
            OrginizeCollectedData(ref collectedSettings, ref collectedMetaData, rows, ref sessionRows, ref headerRow);

            // Add header row.
            rows.Add(headerRow);
            rows.AddRange(sessionRows);

            // Code page 1252 is used, so characters outside it are not written as they are.
            File.WriteAllText(filename, DataToCsv(rows), Encoding.GetEncoding(1252));
        }

        /// <summary>
        /// Appends collected columns to the block's rows, moves the block into rows, then replaces
        /// every collection with a new empty one for the next block.
        /// </summary>
        private static void OrginizeCollectedData(
            ref Dictionary<string, List<string>> settings,
            ref Dictionary<string, List<string>> metaData,
            List<List<string>> rows,
            ref List<List<string>> sessionRows,
            ref List<string> headerRow)
        {
            AddSettingsOrMetaDataToOutput(settings, sessionRows, headerRow);
            AddSettingsOrMetaDataToOutput(metaData, sessionRows, headerRow);
            rows.Add(headerRow);
            headerRow = new List<string>();
            settings = new Dictionary<string, List<string>>();
            metaData = new Dictionary<string, List<string>>();
            rows.AddRange(sessionRows);
            sessionRows = new List<List<string>>();
        }

        private static void AddSettingsOrMetaDataToOutput(Dictionary<string, List<string>> metaData, List<List<string>> sessionRows, List<string> headerRow)
        {
            foreach (var pair in metaData)
            {
                // The header cell is added only on the first row, so a block with no rows gets
                // neither header cells nor values for the pair.
                for (int i = 0; i < sessionRows.Count; ++i)
                {
                    var sessionRow = sessionRows[i];
                    if (i < 1)
                    {
                        headerRow.Add(pair.Key);
                    }
                    // Each list has one entry per row; padding in NormalizeAddEmptySpace keeps
                    // this true.
                    sessionRow.Add(pair.Value[i]);
                }
            }
        }


        /// <summary>
        /// Pads all lists to rowCount entries with empty strings.
        /// </summary>
        private static void NormalizeAddEmptySpace(Dictionary<string, List<string>> data, int rowCount)
        {
            foreach (var item in data)
            {
                var count = rowCount - item.Value.Count;
                if (count >= 1)
                {
                    item.Value.AddRange(Enumerable.Repeat(string.Empty, count));
                }
            }
        }

        private static string DataToCsv(IEnumerable<List<string>> data)
        {
            var lines = new List<string>();

            foreach (var row in data)
            {
                // Cells are wrapped in quotes and embedded quotes are doubled.
                var concataned = row.Select(x => "\"" + x?.Replace("\"", "\"\"") + "\"");

                // Add each line to row, between each item in line is a ; / {current culture ToString()} character
                lines.Add(string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, concataned));
            }


            return string.Join(Environment.NewLine, lines);
        }
    }
}
