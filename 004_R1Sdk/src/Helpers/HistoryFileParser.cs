using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelnorenLib.Utils;
using R1Sdk.Commands;
using R1Sdk.Communication.Files;
using R1Sdk.Exceptions;
using R1Sdk.Files;
using R1Sdk.Measurements;
using R1Sdk.Models;

namespace R1Sdk.Helpers
{
    /// <summary>
    /// Reads the meter's history files, little-endian like its messages:
    /// <list type="bullet">
    /// <item>history/sessions.bin: the session list, HistorySessionListItem.Size (21) bytes per
    /// session: session number, start time, end time (0 while the session runs), first
    /// measurement number, measurement count, each 32 bits, then the lid byte.</item>
    /// <item>history/session.bin, arg1 = session number: that session's 21-byte entry.</item>
    /// <item>history/measurement.bin, arg1 = measurement number: the MeasurementReport payload,
    /// then its ValueCount MeasurementValueReport payloads. A record without values marks the end
    /// of the history.</item>
    /// <item>history/waveform.bin, arg1 = measurement number, arg2 = first sample: the next part
    /// of the measurement's waveform as 32-bit floats, empty past its end.</item>
    /// </list>
    /// Times are the meter's 32-bit time. Ids are UniqueIdHelper ids with the session start time.
    /// </summary>
    internal static class HistoryFileParser
    {
        private const string SessionListPath = "history/sessions.bin";
        private const string SessionPath = "history/session.bin";
        private const string MeasurementPath = "history/measurement.bin";
        private const string WaveformPath = "history/waveform.bin";

        public static HistorySessionList ReadHistorySessionList(FileManager fileManager, string serialNumber, HistorySessionCache cache)
        {
            var data = fileManager.ReadFile(SessionListPath, 0U, 0U);
            var reader = CreateReader(data);
            var items = new List<HistorySessionListItem>();
            for (int i = 0; i < data.Length / HistorySessionListItem.Size; i++)
            {
                var item = ToListItem(ReadSessionFile(reader), serialNumber);
                cache.AddIfNotExist(item.Id, item);
                items.Add(item);
            }

            return new HistorySessionList(items);
        }

        /// <summary>
        /// A session the cache holds complete is not read again.
        /// </summary>
        public static HistorySession ReadHistorySession(FileManager fileManager, string id, MeasurementInfo measurementInfo, string serialNumber, string name, HistorySessionCache cache)
        {
            var session = cache.GetSession(id);
            if (session != null)
            {
                return session;
            }

            var sessionNr = UniqueIdHelper.ParseIdToSessionOrMeasurementNrInInstrument(id);
            var sessionFile = ReadSessionFile(CreateReader(fileManager.ReadFile(SessionPath, sessionNr, 0U)));
            session = new HistorySession(ToListItem(sessionFile, serialNumber));
            cache.Update(id, session);
            return session;
        }

        public static List<Measurement> ReadHistoryMeasurements(FileManager fileManager, MeasurementInfo measurementInfo, string serialNumber, string name, List<uint> measurementNrs, bool readWaveforms)
        {
            var measurements = new List<Measurement>();
            foreach (var measurementNr in measurementNrs)
            {
                var reader = CreateReader(fileManager.ReadFile(MeasurementPath, measurementNr, 0U));
                var report = new MeasurementReportParameters();
                report.Deserialize(reader);
                var values = new List<MeasurementValueReportParameters>();
                for (int i = 0; i < report.ValueCount; i++)
                {
                    var value = new MeasurementValueReportParameters();
                    value.Deserialize(reader);
                    values.Add(value);
                }

                var type = report.ValueCount == 0 ? MeasurementType.EndOfHistory : MeasurementType.Completed;
                var measurement = MeasurementBuilder.Build(report, values, measurementInfo, serialNumber, type);
                measurements.Add(readWaveforms ? ReadHistoryWaveform(fileManager, measurement) : measurement);
            }

            return measurements;
        }

        /// <summary>
        /// Reads Duration samples in parts and gives them to the first item, the measurement's
        /// main value. Throws WaveformNotEnoughSamples when the meter holds fewer.
        /// </summary>
        public static Measurement ReadHistoryWaveform(FileManager fileManager, Measurement measurement)
        {
            var item = measurement.Items.FirstOrDefault();
            if (item == null)
            {
                return measurement;
            }

            var measurementNr = UniqueIdHelper.ParseIdToSessionOrMeasurementNrInInstrument(measurement.Id);
            var samples = new List<float>();
            while (samples.Count < measurement.Duration)
            {
                samples.AddRange(ReadHistoryWaveformPart(fileManager, measurementNr, (uint)samples.Count));
            }

            item.Waveform = samples.ToArray();
            return measurement;
        }

        public static List<float> ReadHistoryWaveformPart(FileManager fileManager, uint measurementNr, uint offset)
        {
            var data = fileManager.ReadFile(WaveformPath, measurementNr, offset);
            var reader = CreateReader(data);
            var samples = new List<float>();
            for (int i = 0; i < data.Length / sizeof(float); i++)
            {
                samples.Add(reader.ReadSingle());
            }

            if (samples.Count == 0)
            {
                throw new ReadFileException($"The waveform of measurement {measurementNr} has no samples from {offset} on.", FileError.WaveformNotEnoughSamples);
            }

            return samples;
        }

        private static HistorySessionFile ReadSessionFile(EndianBinaryReader reader)
        {
            return new HistorySessionFile(reader.ReadUInt32(), DateTimeHelper.UInt32ToDateTime(reader.ReadUInt32()),
                DateTimeHelper.UInt32ToDateTime(reader.ReadUInt32()), reader.ReadUInt32(), reader.ReadUInt32(), reader.ReadByte());
        }

        /// <summary>
        /// The id is made from the UTC start time; the item shows local times.
        /// </summary>
        private static HistorySessionListItem ToListItem(HistorySessionFile file, string serialNumber)
        {
            return new HistorySessionListItem(file.InstrumentInternalSessionId,
                UniqueIdHelper.CreateId(file.InstrumentInternalSessionId, serialNumber, file.SessionStartDateTime),
                file.SessionStartDateTime.ToLocalTime(), file.SessionEndDateTime.ToLocalTime(),
                file.InstrumentInternalFirstMeasurementId, file.MeasurementCount, file.LidType);
        }

        private static EndianBinaryReader CreateReader(byte[] data)
        {
            return new EndianBinaryReader(new BinaryReader(new MemoryStream(data)), false);
        }
    }
}
