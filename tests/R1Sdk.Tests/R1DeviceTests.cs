/*
 * Drives an R1Device over a UsbConnection whose link is a fake meter answering each command key
 * with canned binary replies. At open, the device's identity, firmware, unit names and user
 * settings are taken from those replies and from JSON files served through the file transfer
 * commands. The tests also push unsolicited measurement and value reports and check how they
 * become one Measurement. Other tests read files in CRC-checked chunks and read the history
 * session list. Flags on the fake meter switch individual replies to an error status or a
 * different end CRC.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using HidLib;
using PelnorenLib.General;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using R1Sdk.Communication.Files;
using R1Sdk.Device;
using R1Sdk.Exceptions;
using R1Sdk.Helpers;
using R1Sdk.Models;
using R1Sdk.Resources;
using R1Sdk.Settings;
using Xunit;

namespace R1Sdk.Tests
{
    /// <summary>
    /// UsbConnection, R1Commands and R1Device joined as DeviceManager joins them, over a fake USB
    /// link that answers like an R1 meter.
    /// </summary>
    public class R1DeviceTests : IDisposable
    {
        /// <summary>
        /// The base time is in UTC; reports carry it as Unix seconds, and the history test expects
        /// it back in local time.
        /// </summary>
        private static readonly DateTime T1 = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own meter and
        /// connection.
        /// </summary>
        private readonly FakeMeter meter = new FakeMeter();
        private UsbConnection connection;

        public void Dispose()
        {
            // The connection is null if a test never opened one.
            connection?.Close();
        }

        private R1Device Open()
        {
            connection = new UsbConnection(meter);
            connection.Open();
            Assert.True(connection.IsOpen);
            // The identity, firmware and settings asserted by the tests come from the meter's
            // answers once the device is created on the open connection.
            return new R1Device(connection);
        }

        [Fact]
        public void MeterOpensWithIdentityFirmwareAndSettings()
        {
            var device = Open();

            Assert.Equal(4521u, device.SerialNumber);
            Assert.Equal("R1 test", device.Name);
            // The firmware reply writes 13, 0, 1, 2, 3, and the version string is built from the
            // last three.
            Assert.Equal("1.2.3", device.FirmwareInfo.FirmwareVersion);
            Assert.True(device.IsProtocolVersionOk);
            // The display name comes from info/meastypes.json.
            Assert.Equal("Dose rate", device.UnitsKeyValue["H_STAR_10_DOSE_RATE"]);
            // The three settings are those listed in settings/user.json.
            Assert.Equal(3, device.UserSettings.Count);
        }

        [Fact]
        public void FailedFirmwareQueryIsNotAnAcceptedProtocol()
        {
            // The firmware reply is sent with status 1 instead of 0.
            meter.FailFirmwareInfo = true;
            var device = Open();

            Assert.False(device.IsProtocolVersionOk);
            // When the firmware query fails, the user settings are left null.
            Assert.Null(device.UserSettings);
        }

        [Fact]
        public void MountedLidAndCalibrationAreReadAndAnErrorCodeStillThrows()
        {
            var device = Open();

            // GetStatus answers with lid byte 2, which maps to AirKerma.
            Assert.Equal(LidType.AirKerma, device.GetStatus().LidType);
            // The first production info byte is 0x80, and its top bit marks the calibration factor
            // as available.
            Assert.True(device.GetProductionInfo().CfIsAvailable);
            // From now on the production info reply carries status 20, which surfaces as the
            // exception's error code.
            meter.ProductionInfoError = 20;
            var e = Assert.Throws<PelnorenResponseErrorException>(() => device.GetProductionInfo());
            Assert.Equal(20, e.PelnorenResponseMessage.ErrorCode);
        }

        [Fact]
        public void MeasurementReportAndItsValuesBecomeOneMeasurement()
        {
            var device = Open();
            Measurement received = null;
            var done = new ManualResetEventSlim();
            device.MeasurementReceived += (s, m) => { received = m; done.Set(); };

            // The report announces two values for measurement 77; the event must wait until both
            // values have arrived.
            meter.Send(0x06, MeasurementReport(77, valueCount: 2, storeReason: 1, error: 12));
            // This value belongs to measurement 99, so it must not end up in measurement 77.
            meter.Send(0x20, ValueReport(99, 0, 0, "9.9"));
            // Index 1 arrives before index 0, yet the items must come out in index order, with the
            // rate first.
            meter.Send(0x20, ValueReport(77, 1, 1, "2.50"));
            meter.Send(0x20, ValueReport(77, 0, 0, "1.5"));

            Assert.True(done.Wait(5000));
            Assert.Equal(MeasurementType.Standard, received.Type);
            Assert.Equal(77u, UniqueIdHelper.ParseIdToSessionOrMeasurementNrInInstrument(received.Id));
            Assert.Equal(5u, UniqueIdHelper.ParseIdToSessionOrMeasurementNrInInstrument(received.SessionId));
            // Lid byte 1 in the report maps to H10.
            Assert.Equal(LidType.H10, received.LidType);
            // Error byte 12 in the report surfaces as "Instrument busy".
            Assert.Equal("Instrument busy", received.ErrorString);
            Assert.Equal(new[] { "H_STAR_10_DOSE_RATE", "H_STAR_10_DOSE" }, received.Items.Select(it => it.Key));
            var rate = received.Items.First();
            Assert.Equal(1.5m, rate.ScaledValue.Value);
            Assert.Equal("µSv/h", rate.ScaledValue.Unit);
            Assert.Equal("µSv", received.Items.Last().UnscaledValue.Unit);
        }

        [Fact]
        public void UserSettingsAreReadAndChanged()
        {
            var device = Open();
            var sound = (BoolSetting)device.UserSettings[0];
            var unit = (EnumSetting)device.UserSettings[1];
            var alarm = (RangeSetting)device.UserSettings[2];
            // The meter holds 1, 0 and 2.5 for setting ids 1 to 3: 1 reads as true, and 0 selects
            // the SV entry, whose value is 0.
            Assert.True(sound.Value);
            Assert.Equal("SV", unit.Value.Key);
            Assert.Equal(2.5f, alarm.Value);
            Assert.Equal("µSv/h", alarm.Unit);

            sound.Value = false;
            // REM is the enumeration entry with value 1.
            unit.Value = new EnumData { Key = "REM" };
            device.SaveUserSettings();

            // Saving writes every setting of group 2, including the unchanged alarm at 2.5, and
            // only then stores group 2.
            Assert.Equal(new[] { "Set 2/1=0", "Set 2/2=1", "Set 2/3=2.5", "Store 2" }, meter.Log);
        }

        [Fact]
        public void FileTransferIsCrcChecked()
        {
            // Only the connection is needed here, so the returned device is not used.
            Open();
            // 120 bytes reach the host as chunks of 50, 50 and 20 bytes.
            var content = Enumerable.Range(0, 120).Select(i => (byte)i).ToArray();
            meter.Files["test.bin"] = content;

            Assert.Equal(content, connection.Commands.ReadFile(9));
            meter.EndCrc = 0xDEADBEEF;
            Assert.Equal(content, connection.Commands.ReadFile(9));
            meter.EndCrc = 0x12345678;
            // The test expects this end CRC to fail the read with CrcError.
            var e = Assert.Throws<ReadFileException>(() => connection.Commands.ReadFile(9));
            Assert.Equal(FileError.CrcError, e.Error);
        }

        [Fact]
        public void HistorySessionListIsRead()
        {
            var device = Open();
            // Session 2 has end time 0, so it counts as still running.
            meter.Files["history/sessions.bin"] = SessionEntry(1, T1, T1.AddHours(1), 10, 3, 2).Concat(SessionEntry(2, T1.AddDays(1), DateTime.MinValue, 13, 1, 1)).ToArray();
            // The running session (no end time yet) is read again by its number.
            meter.Files["history/session.bin#2"] = SessionEntry(2, T1.AddDays(1), T1.AddDays(1).AddHours(2), 13, 2, 1);

            var list = device.GetHistorySessionList();

            Assert.Equal(2, list.Count);
            // The start time is sent as UTC seconds and returned in local time.
            Assert.Equal(T1.ToLocalTime(), list[0].SessionStartDateTime);
            var first = device.ReadHistorySession(list[0].Id);
            Assert.Equal(LidType.AirKerma, first.LidType);
            // First measurement 10 with count 3 gives the ids 10, 11 and 12.
            Assert.Equal(new uint[] { 10, 11, 12 }, first.AllMeasurementIds.Select(UniqueIdHelper.ParseIdToSessionOrMeasurementNrInInstrument));
            // The running session is read again from history/session.bin#2, which reports 2
            // measurements instead of the list's 1.
            Assert.Equal(2u, device.ReadHistorySession(list[1].Id).MeasurementCount);
        }

        [Fact]
        public void ErrorCodeWithoutTextOfItsOwnGivesTheGenericText()
        {
            Assert.Equal("Error 7", ErrorStrings.Error(7));
        }

        /// <summary>
        /// Lays out the fields in the order the SDK reads a measurement report; BinaryWriter writes
        /// them little-endian.
        /// </summary>
        private static byte[] MeasurementReport(uint id, byte valueCount, byte storeReason, byte error)
        {
            return Payload(w =>
            {
                w.Write(id);
                // The measurement time is five minutes after T1; the session start at the end of
                // the report is T1 itself.
                w.Write(Seconds(T1.AddMinutes(5)));
                w.Write((byte)0); // flags
                w.Write(error);
                w.Write(valueCount);
                w.Write((byte)1); // lid
                w.Write(storeReason);
                w.Write((byte)0);
                w.Write(0.5f); // waveform sample
                w.Write((byte)100);
                w.Write((byte)100);
                w.Write(0u); // CF adjustment time
                w.Write(new byte[10]);
                w.Write(21.5f); // NTC
                w.Write(60u); // duration
                w.Write(0u);
                w.Write(3u); // displayed index
                w.Write(5u); // session
                w.Write(Seconds(T1));
            });
        }

        /// <summary>
        /// index sets the value's place among the measurement's items, and measType + 1 selects the
        /// unit name by its position in units.json.
        /// </summary>
        private static byte[] ValueReport(uint measurementId, byte index, byte measType, string value)
        {
            return Payload(w =>
            {
                w.Write(measurementId);
                w.Write(index);
                w.Write(measType);
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write((byte)(measType + 1)); // scaled unit
                w.Write((byte)(measType + 1)); // unscaled unit
                // The value text is sent twice, in a 8-byte field and a 16-byte field.
                w.Write(Text(value, 8));
                w.Write(Text(value, 16));
            });
        }

        private static byte[] SessionEntry(uint nr, DateTime start, DateTime end, uint first, uint count, byte lid)
        {
            return Payload(w =>
            {
                w.Write(nr);
                w.Write(Seconds(start));
                // A running session has no end time and is sent as 0.
                w.Write(end == DateTime.MinValue ? 0u : Seconds(end));
                w.Write(first);
                w.Write(count);
                w.Write(lid);
            });
        }

        /// <summary>
        /// Converts to whole seconds since the Unix epoch; any fraction of a second is dropped by
        /// the uint cast.
        /// </summary>
        private static uint Seconds(DateTime utc) => (uint)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;

        private static byte[] Text(string text, int length)
        {
            var bytes = new byte[length];
            // The field is zero-padded; text longer than the field would make CopyTo throw.
            Encoding.UTF8.GetBytes(text).CopyTo(bytes, 0);
            return bytes;
        }

        private static byte[] Payload(Action<BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            {
                write(new BinaryWriter(stream));
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Answers the commands R1Device sends when it opens, reads and changes settings, and reads
        /// files (file id = line in the file table, which is file 0).
        /// </summary>
        private class FakeMeter : ILinkDevice
        {
            /// <summary>
            /// A path's position is its file id; empty entries are ids that have no file, and id 0
            /// is the file table itself.
            /// </summary>
            private static readonly string[] Paths = { "", "info/meastypes.json", "info/units.json", "settings/user.json",
                "history/sessions.bin", "history/session.bin", "", "", "", "test.bin" };

            private readonly BlockingCollection<byte[]> toHost = new BlockingCollection<byte[]>();
            /// <summary>
            /// Values are kept by setting id only; the group read from a request does not select
            /// among them.
            /// </summary>
            private readonly Dictionary<ushort, float> settings = new Dictionary<ushort, float> { { 1, 1 }, { 2, 0 }, { 3, 2.5f } };

            public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();
            public List<string> Log { get; } = new List<string>();
            /// <summary>
            /// When set, this value replaces the real CRC in the end-of-file frame.
            /// </summary>
            public uint? EndCrc { get; set; }
            public bool FailFirmwareInfo { get; set; }
            public byte ProductionInfoError { get; set; }

            public FakeMeter()
            {
                // Builds lines such as "9 test.bin"; entries with an empty path end in a space and
                // are dropped, so "0 " is not listed.
                Files[""] = Encoding.UTF8.GetBytes(string.Join("\n", Paths.Select((p, i) => i + " " + p).Where(l => !l.EndsWith(" "))));
                Files["info/meastypes.json"] = Encoding.UTF8.GetBytes("[{\"key\":\"H_STAR_10_DOSE_RATE\",\"name\":\"Dose rate\"},{\"key\":\"H_STAR_10_DOSE\",\"name\":\"Dose\"}]");
                Files["info/units.json"] = Encoding.UTF8.GetBytes("[\"\",\"µSv/h\",\"µSv\"]");
                Files["settings/user.json"] = Encoding.UTF8.GetBytes(
                    "[{\"id\":1,\"key\":\"SOUND\",\"name\":\"Sound\",\"type\":\"Boolean\"}," +
                    "{\"id\":2,\"key\":\"AMBIENT_DOSE_UNIT\",\"name\":\"Unit\",\"type\":\"Enumeration\",\"entries\":[{\"value\":0,\"key\":\"SV\",\"name\":\"Sv\"},{\"value\":1,\"key\":\"REM\",\"name\":\"rem\"}]}," +
                    "{\"id\":3,\"key\":\"ALARM\",\"name\":\"Alarm\",\"type\":\"Range\",\"min\":0,\"max\":100,\"step\":0.5,\"unit\":\"µSv/h\"}]");
            }

            public bool Connected => true;
            public short InputPacketSize => 65;
            public short OutputPacketSize => 65;
            public ushort VendorId => 0x24D9;
            public ushort ProductId => 0x452;
            public string Address => "fake";

            public byte[] Read()
            {
                // Returns null after 100 ms without a report.
                return toHost.TryTake(out var report, 100) ? report : null;
            }

            public void Disconnect()
            {
            }

            /// <summary>
            /// The status goes in header byte 5; a reply's data starts at the first payload byte.
            /// </summary>
            public void Send(ushort key, byte[] payload, byte status = 0)
            {
                var report = new byte[65];
                // Byte 0 stays zero as report ID 0, and the frame follows it.
                FrameParser.BuildFrame(key, FrameParser.MessageFrame, status, payload).CopyTo(report, 1);
                toHost.Add(report);
            }

            public bool Write(byte[] frame)
            {
                var message = new FrameParser().ParseFrame(frame);
                var r = new BinaryReader(new MemoryStream(message.Data));
                switch (message.Key)
                {
                    case 0x22: // GetFirmwareInfo
                        Send(0x22, Payload(w =>
                        {
                            w.Write((byte)0);
                            foreach (ushort v in new ushort[] { 13, 0, 1, 2, 3 }) w.Write(v);
                            w.Write(Text("R1 firmware", 32));
                        }), (byte)(FailFirmwareInfo ? 1 : 0));
                        break;
                    case 0x23: // GetIdentity
                        Send(0x23, Payload(w => { w.Write((byte)0); w.Write(4521u); w.Write(Text("R1 test", 32)); }));
                        break;
                    case 0x10: // GetSetting
                        var group = r.ReadUInt16();
                        var id = r.ReadUInt16();
                        // An id that is not in the settings dictionary would throw
                        // KeyNotFoundException.
                        Send(0x10, Payload(w => { w.Write((byte)0); w.Write(group); w.Write(id); w.Write(settings[id]); }));
                        break;
                    case 0x11: // SetSetting
                        // The invariant culture keeps the logged value as "2.5" in every locale.
                        Log.Add($"Set {r.ReadUInt16()}/{r.ReadUInt16()}={r.ReadSingle().ToString(System.Globalization.CultureInfo.InvariantCulture)}");
                        Send(0x11, new byte[0]);
                        break;
                    case 0x1C: // StoreSettings
                        Log.Add($"Store {r.ReadUInt16()}");
                        Send(0x1C, new byte[0]);
                        break;
                    case 0x1D: // GetStatus: lid 2 mounted
                        Send(0x1D, new byte[] { 2 });
                        break;
                    case 0x2F: // GetProductionInfo: CF available (top bit), then 20 bytes of CRC, time, revisions
                        Send(0x2F, new byte[] { 0x80 }.Concat(new byte[20]).ToArray(), ProductionInfoError);
                        break;
                    case 0x0C: // ReadFile
                        var fileId = r.ReadUInt16();
                        var arg1 = r.ReadUInt32();
                        // A nonzero second argument is appended as "#n", so session 2 is looked up
                        // as history/session.bin#2.
                        SendFile(Files.TryGetValue(Paths[fileId] + (arg1 != 0 ? "#" + arg1 : ""), out var data) ? data : null);
                        break;
                    default:
                        // Any other key gets an empty success reply, so commands the tests do not
                        // check still complete.
                        Send(message.Key, new byte[0]);
                        break;
                }
                return true;
            }

            private void SendFile(byte[] data)
            {
                if (data == null)
                {
                    // A missing file is answered with status 5 and no data.
                    Send(0x0C, new byte[0], 5); // FileDoesNotExist
                    return;
                }

                // The start frame gives the file length; 50-byte data frames follow, then the CRC
                // frame.
                Send(0x0C, Payload(w => { w.Write((ushort)0); w.Write((uint)data.Length); }));
                for (var offset = 0; offset < data.Length; offset += 50)
                {
                    var chunk = data.Skip(offset).Take(50).ToArray();
                    // Each chunk carries its offset: for 120 bytes these are 0, 50 and 100.
                    Send(0x0D, Payload(w => { w.Write((uint)offset); w.Write(chunk); }));
                }
                Send(0x0E, Payload(w => { w.Write((ushort)0); w.Write(EndCrc ?? Crc32Calculator.CalculateCrc32(data)); }));
            }
        }
    }
}
