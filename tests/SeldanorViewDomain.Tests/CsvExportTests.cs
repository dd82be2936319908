/*
 * Exports a four-measurement session to CSV and reads the file back cell by cell, checking that
 * the measurements are grouped into blocks, each with its own header row. Measurements of one
 * sensor whose panel layouts share keys go into one block. The layout keys set the value columns,
 * each followed by a unit column. The settings columns are the union of the block's settings in
 * first-seen order. Blank cells appear where a measurement lacks a setting.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Seldanor.View.Domain.FileIO;
using Xunit;

namespace SeldanorViewDomain.Tests
{
    public class CsvExportTests
    {
        [Fact]
        public void CsvExportWritesOneRowPerMeasurementWithValuesAndUnits()
        {
            var session = SessionFileTests.NewSession();
            // A second measurement of the same base unit session, with settings the first lacks.
            session.Measurements.Insert(1, SessionFileTests.X2("x2", session.Measurements[0].DateTime.AddSeconds(30), "Ct", new[] { ("kV", "100"), ("Mode", "Auto") }));
            // The embedded quotes must come back intact, so the CSV has to double them inside the
            // quoted cell.
            session.Measurements[1].Comment = "say \"hi\"";
            // A sensor of the same session whose layout has fewer keys gets a block of its own.
            session.PanelLayouts.Add(new Seldanor.View.Domain.Session.PanelLayout { DetectorKey = "Rf", Name = "RF", Keys = { "Dose" } });
            // The list is now x1, x2, x3, r1, giving three blocks: Ct (x1, x2), Rf (x3) and air
            // kerma (r1).
            session.Measurements.Insert(2, SessionFileTests.X2("x3", session.Measurements[0].DateTime.AddSeconds(60), "Rf", new[] { ("kV", "90") }));
            var file = Path.GetTempFileName();
            var fileIO = new FileIO(2);
            var completed = false;
            fileIO.TaskCompleted += () => completed = true;
            try
            {
                Assert.True(fileIO.ExportCsvSession(file, SessionFileTests.Controller(session).Object));
                // The export is read back with code page 1252.
                var text = File.ReadAllText(file, Encoding.GetEncoding(1252));
                // Rows are split only at a newline between a closing and an opening quote, so a
                // newline inside a quoted cell stays in that cell. Each quoted field is then
                // matched and its doubled quotes undone.
                var rows = Regex.Split(text, "(?<=\")" + Environment.NewLine + "(?=\")")
                    .Select(row => Regex.Matches(row, "\"((?:[^\"]|\"\")*)\"").Cast<Match>().Select(m => m.Groups[1].Value.Replace("\"\"", "\"")).ToArray()).ToArray();

                Assert.True(completed);
                // Each base unit session has its header row, then a row per measurement.
                Assert.Equal(7, rows.Length);
                Assert.Equal(new[] { "No", "Sensor", "Date", "Time", "Dose", "", "Dose rate", "", "S/N", "Comment", "kV", "Filter", "Mode" }, rows[0]);
                // The Dose cell holds the unscaled Gy value, formatted in the current culture. The
                // Dose rate item has no value and shows "---". x1 lacks Mode, so its last cell is
                // blank.
                Assert.Equal(new[] { "3", "X2 CT", 0.001234m.ToString(CultureInfo.CurrentCulture), "Gy", "---", "Gy/s", "120", "", "" },
                    rows[1].Take(2).Concat(rows[1].Skip(4).Take(4)).Concat(rows[1].Skip(10)));
                // Only the last line of each cell is compared.
                Assert.Equal(new[] { "say \"hi\"", "100", "", "Auto" }, rows[2].Skip(9).Select(cell => cell.Split('\n').Last()));
                Assert.Equal(new[] { "No", "Sensor", "Date", "Time", "Dose", "", "S/N", "Comment", "kV" }, rows[3]);
                Assert.Equal(new[] { "Gy", "90" }, new[] { rows[4][5], rows[4][8] });
                // r1 has no settings, so its header ends at Comment.
                Assert.Equal(new[] { "No", "Sensor", "Date", "Time", "Dose rate", "", "S/N", "Comment" }, rows[5]);
                Assert.Equal(new[] { "1", "Air kerma", 0.0000015m.ToString(CultureInfo.CurrentCulture), "Gy/h" }, rows[6].Take(2).Concat(rows[6].Skip(4).Take(2)));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
