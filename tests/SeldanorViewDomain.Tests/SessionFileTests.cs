/*
 * Round-trip tests for session files. A session built in memory is exported through FileIO and
 * reopened through FileIO.ImportSession. The import goes into a mocked ISessionController whose
 * callbacks copy the read layouts, icons and measurements into a fresh session. Open waits until
 * FileIO raises either TaskCompleted or ErrorOccurred, then returns the session and any error.
 * Describe flattens every stored field of a measurement into one string, so comparing those
 * strings checks that nothing is lost. NewSession, X2 and Controller are shared with the CSV
 * export tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Moq;
using LidType = R1Sdk.Models.LidType;
using Seldanor.View.Domain.FileIO;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.Language;
using Xunit;
using DomainSession = Seldanor.View.Domain.Session.Session;
using MeasurementType = Seldanor.View.Domain.Session.MeasurementType;

namespace SeldanorViewDomain.Tests
{
    public class SessionFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test and disposes it afterwards, so each test
        /// writes its own file and Dispose removes it.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".x2v");

        public void Dispose() => File.Delete(file);

        [Fact]
        public void SavedSessionOpensUnchanged()
        {
            var saved = NewSession();
            var fileIO = new FileIO(2);
            // On failure, the message of FileIO's last exception is shown.
            Assert.True(fileIO.ExportSession(file, Controller(saved).Object, 2, false), fileIO.LastException?.Message);

            var (opened, error) = Open(file);

            Assert.Null(error);
            // The measurements are compared in order, one Describe string each.
            Assert.Equal(saved.Measurements.Select(Describe), opened.Measurements.Select(Describe));
            // The second measurement must be reopened as an R1Measurement, not just as some
            // IMeasurement.
            Assert.IsType<R1Measurement>(opened.Measurements[1]);
            Assert.Equal(saved.PanelLayouts.Select(it => $"{it.DetectorKey} {it.Name} {it.ColumnsPerRow} {it.FontScale} {string.Join(",", it.Keys)}"),
                opened.PanelLayouts.Select(it => $"{it.DetectorKey} {it.Name} {it.ColumnsPerRow} {it.FontScale} {string.Join(",", it.Keys)}"));
            // The Ct icon's bytes must survive the round trip.
            Assert.Equal(saved.DetectorIcons["Ct"].Icon, opened.DetectorIcons["Ct"].Icon);
            // A measurement with an error shows no value, as the grid reads it, but keeps it.
            Assert.Null(((BaseMeasurement)opened.Measurements[0])["Dose"].Value);
            // 1.234 is x1's scaled Dose in mGy.
            Assert.Equal(1.234m, opened.Measurements[0].ScaledValues[0].Value);
        }

        [Fact]
        public void ChangedFileFailsTheMd5Check()
        {
            new FileIO(2).ExportSession(file, Controller(NewSession()).Object, 2, false);
            // The text changes after the md5 attribute was written, so the stored hash no longer
            // matches the content.
            File.WriteAllText(file, File.ReadAllText(file).Replace("tube check", "tube checked"));

            var (_, error) = Open(file);

            Assert.IsType<InvalidDataException>(error);
            // The reader must report the localized "corrupted" message, not just any exception.
            Assert.Equal(Strings.SessionReader_ReadSession_The_file_is_corrupted_, error.Message);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void OlderFileVersionsOpen(int version)
        {
            new FileIO(2).ExportSession(file, Controller(NewSession()).Object, 2, false);
            // Version 1 files have no waveform time origin; version 0 files also no metadata key.
            var doc = new XmlDocument();
            doc.Load(file);
            // The saved file is rewritten to look like an older version.
            doc.DocumentElement.SetAttribute("version", version.ToString());
            foreach (var node in doc.SelectNodes("//Waveform").Cast<XmlElement>()) node.RemoveAttribute("timeOrigin");
            if (version == 0) foreach (var node in doc.SelectNodes("//Metadata|//DebugMetadata").Cast<XmlElement>()) node.RemoveAttribute("key");
            // The hash covers the root's inner XML, so after these edits it must be recomputed.
            // Without that, the file would fail as corrupted, as in the previous test, rather than
            // exercise version handling.
            doc.DocumentElement.SetAttribute("md5", Md5Utilities.ComputeMd5(doc.DocumentElement.InnerXml));
            doc.Save(file);

            var (opened, error) = Open(file);

            Assert.Null(error);
            // A waveform without a timeOrigin attribute opens with a time origin of 0.
            Assert.Equal(0f, opened.Measurements[0].Waveforms[0].TimeOrigin);
            // Data[0] is x1's BaseUnit metadata node. Without a key attribute, its Key reads as an
            // empty string.
            Assert.Equal(version == 0 ? "" : "BaseUnit", opened.Measurements[0].Metadata.Data[0].Key);
        }

        /// <summary>
        /// Opens the file through FileIO into a fresh controller, as the program does, and waits
        /// for the import to end.
        /// </summary>
        private static (DomainSession, Exception) Open(string path)
        {
            var session = new DomainSession();
            var controller = Controller(session);
            // The mock does nothing by default, so these callbacks copy what the reader produces
            // into the session that the test inspects.
            controller.Setup(c => c.StartNewSession(It.IsAny<DomainSession>(), path)).Callback<DomainSession, string>((read, _) =>
            {
                foreach (var layout in read.PanelLayouts) session.PanelLayouts.Add(layout);
                foreach (var icon in read.DetectorIcons.Values) session.AddDetectorIcon(icon);
            });
            controller.Setup(c => c.AddSessionMeasurementsWithProgress(It.IsAny<DomainSession>(), It.IsAny<System.ComponentModel.BackgroundWorker>()))
                .Callback<DomainSession, System.ComponentModel.BackgroundWorker>((read, _) => read.ReadMeasurements.ForEach(session.Measurements.Add));
            var fileIO = new FileIO(2);
            Exception error = null;
            // The import finishes through events, so the event is set by either success or error.
            // If neither arrives within 30 seconds, the test fails instead of hanging.
            using (var done = new ManualResetEventSlim())
            {
                fileIO.TaskCompleted += done.Set;
                // The error is stored before Set, so it is visible once Wait returns.
                fileIO.ErrorOccurred += (ex, _) => { error = ex; done.Set(); };
                fileIO.ImportSession(path, controller.Object);
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }
            return (session, error);
        }

        /// <summary>
        /// The mock is loose: only Session is set up, and other members return defaults. The mock
        /// itself is returned so that callers such as Open can add more setups.
        /// </summary>
        internal static Mock<ISessionController> Controller(DomainSession session)
        {
            var controller = new Mock<ISessionController>();
            controller.SetupGet(c => c.Session).Returns(session);
            return controller;
        }

        /// <summary>
        /// Two measurements: x1 from an X2 on detector Ct and r1 from an R1 air kerma sensor. There
        /// is a layout for each detector key and one detector icon.
        /// </summary>
        internal static DomainSession NewSession()
        {
            var start = new DateTime(2024, 5, 6, 8, 0, 0);
            var session = new DomainSession();
            session.Measurements.Add(X2("x1", start.AddMinutes(1), "Ct", new[] { ("kV", "120"), ("Filter", "") }));
            session.Measurements.Add(R1("r1", start.AddMinutes(2)));
            session.PanelLayouts.Add(new PanelLayout { DetectorKey = "Ct", Name = "CT", ColumnsPerRow = 2, FontScale = 1.5f, Keys = { "Dose", "DoseRate" } });
            // The key must equal the R1 measurement's DetectorKey, LidType.AirKerma.ToString(),
            // for the layout to belong to it.
            session.PanelLayouts.Add(new PanelLayout { DetectorKey = LidType.AirKerma.ToString(), Name = "452", ColumnsPerRow = 1, FontScale = 1f, Keys = { R1MeasurementParser.KeyDoseRate } });
            session.AddDetectorIcon(new Detector { Key = "Ct", Icon = new byte[] { 1, 2, 3, 250 } });
            return session;
        }

        /// <summary>
        /// Builds an X2 measurement numbered 3. Its Dose item has a value and no error. Its Dose
        /// rate item has no value, no digits and an item error. Both the mGy (scaled) and Gy
        /// (unscaled) lists are given, along with one waveform, a nested metadata tree, the given
        /// settings, debug metadata and a measurement-level error.
        /// </summary>
        internal static X2Measurement X2(string id, DateTime dateTime, string detectorKey, (string, string)[] settings)
        {
            var itemError = new KeyValuePair<string, string>("Over range", "too high");
            // The empty-string "no error" here contrasts with the null pair in R1. Describe
            // formats null and empty strings the same way, though, so the round-trip check cannot
            // tell them apart.
            var noError = new KeyValuePair<string, string>("", "");
            Metadata ItemMeta() => new Metadata { Name = "Range", Text = "1", Key = "Range" };
            return new X2Measurement(id, 3, MeasurementType.Completed, dateTime, detectorKey, "X2 CT",
                new MeasurementContext("session-1", "3", dateTime.Date),
                new List<MeasurementValue> { new MeasurementValue("Dose", "Dose", "mGy", 1.234m, 3, noError, ItemMeta()), new MeasurementValue("Dose rate", "DoseRate", "mGy/s", null, null, itemError, ItemMeta()) },
                new List<MeasurementValue> { new MeasurementValue("Dose", "Dose", "Gy", 0.001234m, 6, noError, ItemMeta()), new MeasurementValue("Dose rate", "DoseRate", "Gy/s", null, null, itemError, ItemMeta()) },
                new List<Waveform> { new Waveform("Gy", "Dose", "Dose", 1000, new[] { -2f, -1f, 0f }, new[] { 0.5f, 1.5f, 2.5f }, 3, 0.5f, new WaveformTimeInfo(0.002f, 0.01f, 0.001f, 3)) },
                new Metadata { Name = "", Text = "", Key = "", Data = { new Metadata { Name = "X2", Text = "X2 base unit", Key = "BaseUnit", Data = { new Metadata { Name = "Serial number", Text = "1234", Key = "SerialNumber" } } } } },
                settings.Select(s => new KeyValuePair<string, string>(s.Item1, s.Item2)).ToList(),
                new Metadata { Name = "Debug", Text = "d", Key = "Debug" },
                new KeyValuePair<string, string>("Aborted", "by user"), true, "tube check");
        }

        /// <summary>
        /// An R1 measurement numbered 1. Its single Dose rate value is 1.5 uGy/h scaled and
        /// 0.0000015 Gy/h unscaled. Its waveform has null time info, and it has no settings and
        /// null debug metadata, which exercises the null paths when saving.
        /// </summary>
        private static R1Measurement R1(string id, DateTime dateTime)
        {
            var noError = new KeyValuePair<string, string>(null, null);
            var header = new Metadata { Name = "", Text = "", Key = "", Data = { new Metadata { Name = "R1", Text = "R1", Key = "BaseUnit" } } };
            return new R1Measurement(id, 1, MeasurementType.Completed, dateTime, LidType.AirKerma.ToString(), "Air kerma",
                new MeasurementContext("session-2", "1", dateTime),
                new List<MeasurementValue> { new MeasurementValue("Dose rate", R1MeasurementParser.KeyDoseRate, "uGy/h", 1.5m, 2, noError, new Metadata()) },
                new List<MeasurementValue> { new MeasurementValue("Dose rate", R1MeasurementParser.KeyDoseRate, "Gy/h", 0.0000015m, 7, noError, new Metadata()) },
                new List<Waveform> { new Waveform("Gy/h", R1MeasurementParser.KeyDoseRate, "Dose rate", 1, new[] { 1f, 2f, 3f }, new[] { 4f, 5f, 6f }, 2, 0, null) },
                header, new List<KeyValuePair<string, string>>(), null, new KeyValuePair<string, string>(null, null), false, "", 3, 0f);
        }

        private static string Describe(IMeasurement m)
        {
            // Metadata is written as nested brackets, with children appended recursively. Null
            // gives "[||]", so a missing node still takes a place in the string.
            string Meta(Metadata d) => d == null ? "[||]" : $"[{d.Key}|{d.Name}|{d.Text}{string.Concat(d.Data.Select(Meta))}]";
            string Value(MeasurementValue v) => $"{v.Key}|{v.Label}|{v.Unit}|{v.Value}|{v.Digits}|{v.Error.Key}|{v.Error.Value}|{Meta(v.Metadata)}";
            // TimeInfo is read with null-conditional access because R1 waveforms have none.
            string Wave(Waveform w) => $"{w.Key}|{w.Label}|{w.Unit}|{w.SampleRate}|{string.Join(",", w.XSamples)}|{string.Join(",", w.YSamples)}|{w.Digits}|{w.TimeOrigin}|{w.TimeInfo?.StartOffset}|{w.TimeInfo?.StopOffset}|{w.TimeInfo?.Resolution}|{w.TimeInfo?.Digits}";
            // The date is compared by Ticks, so even sub-second differences would fail. Settings
            // pairs appear in their KeyValuePair string form.
            return string.Join(" ; ", m.Id, m.Number, m.Type, m.DateTime.Ticks, m.DetectorKey, m.DetectorName, m.Tagged, m.Comment, m.ErrorName, m.ErrorValue, m.DisplayError,
                m.MeasurementContext.SessionId, m.MeasurementContext.SessionIndex, m.MeasurementContext.SessionStartDate.Ticks,
                string.Join(",", m.ScaledValues.Select(Value)), string.Join(",", m.UnscaledValues.Select(Value)), string.Join(",", m.Waveforms.Select(Wave)),
                string.Join(",", m.Settings), Meta(m.Metadata), Meta(m.DebugMetadata));
        }
    }
}
