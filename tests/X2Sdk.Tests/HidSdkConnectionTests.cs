/*
 * Checks that HidSdkConnection performs the open handshake, rebuilds a file sent over several
 * frames, reports a CRC mismatch, and refuses a unit that answers with the already-connected key.
 * A private ILinkDevice fake reads each host frame in Write and queues reply reports that Read
 * hands back. Each test gets its own fake and a connection opened in the constructor, which
 * Dispose closes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using HidLib;
using PelnorenLib.Utils;
using X2Sdk.Connections;
using X2Sdk.Exceptions;
using Xunit;

namespace X2Sdk.Tests
{
    /// <summary>
    /// HidSdkConnection over a fake USB link that answers like a base unit: handshake replies, and a
    /// file read as start-of-file, data frames and end-of-file with the file's CRC-32.
    /// </summary>
    public class HidSdkConnectionTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so Files and CrcOffset set in one test never
        /// reach another.
        /// </summary>
        private readonly FakeBaseUnitLink link = new FakeBaseUnitLink();
        private readonly HidSdkConnection connection;

        public HidSdkConnectionTests()
        {
            connection = new HidSdkConnection(link, "usb");
            // Open sends HostReady (0x209) and, with LinkedOther false, gets the DeviceReady
            // (0x20A) reply from the fake.
            connection.Open();
        }

        public void Dispose()
        {
            connection.Close();
        }

        [Fact]
        public void FileReadArrivesWholeOverSeveralFrames()
        {
            // The 21-character element repeated 10 times gives 210 bytes, which the fake sends as
            // data frames of 58, 58, 58 and 36 bytes, so reassembly across frames is tested.
            var content = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("<Identity name=\"X2\"/>", 10)));
            link.Files["/meta/BaseUnit/identity.xml"] = content;

            Assert.True(connection.IsOpen);
            Assert.Equal(content, connection.ReadFile("/meta/BaseUnit/identity.xml"));
        }

        [Fact]
        public void BadCrcIsACrcError()
        {
            link.Files["/a.xml"] = new byte[] { 1, 2, 3 };
            // The end-of-file frame then carries the real CRC-32 plus 1, so it no longer matches
            // the three bytes received.
            link.CrcOffset = 1;

            var e = Assert.Throws<FileException>(() => connection.ReadFile("/a.xml"));
            Assert.Equal(FileError.CrcError, e.Error);
        }

        [Fact]
        public void UnitLinkedToAnotherHostIsNotLeftOpen()
        {
            // This connection is built here and never opened in the constructor, so the test's own
            // Open call is the first handshake it makes.
            var other = new HidSdkConnection(new FakeBaseUnitLink { LinkedOther = true }, "usb");

            var e = Assert.Throws<ConnectionException>(() => other.Open());
            Assert.Equal(ConnectionError.AlreadyConnected, e.Error);
            Assert.False(other.IsOpen);
        }

        private class FakeBaseUnitLink : ILinkDevice
        {
            private readonly BlockingCollection<byte[]> toHost = new BlockingCollection<byte[]>();

            public ConcurrentDictionary<string, byte[]> Files { get; } = new ConcurrentDictionary<string, byte[]>();

            public uint CrcOffset { get; set; }

            public bool LinkedOther { get; set; }

            public bool Connected => true;
            public short InputPacketSize => 65;
            public short OutputPacketSize => 65;
            public ushort VendorId => 0x24D9;
            public ushort ProductId => 0x09CE;
            public string Address => "fake";

            public byte[] Read()
            {
                // Waits up to 100 ms for a queued reply and returns null if none arrives.
                return toHost.TryTake(out var report, 100) ? report : null;
            }

            public bool Write(byte[] frame)
            {
                // Host frames carry no report ID: key in bytes 0–1, payload length in bytes 2–3
                // (both little-endian), payload from byte 6.
                var key = (ushort)(frame[0] | frame[1] << 8);
                var payload = frame.Skip(6).Take(frame[2] | frame[3] << 8).ToArray();
                switch (key)
                {
                    case 0x209: // HostReady -> (LinkedOther,) DeviceReady
                        if (LinkedOther)
                        {
                            // The notice is handled on another thread; the unit answers later.
                            Send(0x2F2, new byte[0]);
                            System.Threading.Thread.Sleep(300);
                        }

                        Send(0x20A, new byte[0]);
                        break;
                    case 0x202: // ReadFile: ack, then the file as events
                        // The payload is the UTF-8 path; a path not in Files makes this indexer
                        // throw.
                        var data = Files[Encoding.UTF8.GetString(payload)];
                        Send(key, new byte[0]);
                        Send(0x203, BitConverter.GetBytes((uint)data.Length));
                        // 58 payload bytes per frame is the 65-byte input report minus the 7
                        // header bytes that Send writes.
                        for (var i = 0; i < data.Length; i += 58)
                        {
                            Send(0x204, data.Skip(i).Take(58).ToArray());
                        }

                        // CRC-32 of the data plus CrcOffset, as four bytes in the machine's byte
                        // order.
                        Send(0x205, BitConverter.GetBytes(Crc32Calculator.CalculateCrc32(data) + CrcOffset));
                        break;
                    default:
                        // Any other key is acknowledged by echoing it back with an empty payload.
                        Send(key, new byte[0]);
                        break;
                }

                return true;
            }

            public void Disconnect()
            {
            }

            private void Send(ushort key, byte[] payload)
            {
                // Report ID, key, length, type, status 0, payload.
                var report = new byte[] { 0, (byte)key, (byte)(key >> 8), (byte)payload.Length, 0, 0, 0 }.Concat(payload).ToArray();
                toHost.Add(report);
            }
        }
    }
}
