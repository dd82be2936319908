/*
 * Runs PelnorenLib's command stack, from MessageSocket through CommandQueue to PelnorenCommands,
 * over an in-memory HID link. Frames the host writes go to a reply function that can queue an
 * answer. The socket then reads that answer back as a 65-byte report. The tests cover a synced
 * command and its decoded reply, an error status turned into an exception, timeouts with retries,
 * and the socket holding back sends until the unit acknowledges them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using HidLib;
using PelnorenLib.General;
using PelnorenLib.Hid;
using PelnorenLib.Utils;
using Xunit;

namespace PelnorenLib.Tests
{
    public class TransportTests
    {
        /// <summary>
        /// Passed to PelnorenCommands so that error code 4 appears by name, FileDoesNotExist, in
        /// the exception message.
        /// </summary>
        private enum TestError : byte { NoError = 0, FileDoesNotExist = 4 }

        private class ValueParameters : ICommandParameters
        {
            public uint Value { get; set; }

            /// <summary>
            /// The value is written little-endian: the expected frame shows 0x0A0B0C0D as 0D 0C 0B
            /// 0A.
            /// </summary>
            public void Serialize(EndianBinaryWriter writer) => writer.Write(Value);

            public void Deserialize(EndianBinaryReader reader) => Value = reader.ReadUInt32();
        }

        /// <summary>
        /// A 65-byte HID link: Write takes a frame without report ID; Read gives report ID 0 plus
        /// the frame, or null after 50 ms of silence. Reply builds the answer to a written frame.
        /// </summary>
        private class FakeLink : ILinkDevice
        {
            /// <summary>
            /// Holds whole input reports; Read waits up to 50 ms for one, which gives the socket's
            /// reader loop its polling pace.
            /// </summary>
            public readonly BlockingCollection<byte[]> Incoming = new BlockingCollection<byte[]>();
            public readonly List<byte[]> Written = new List<byte[]>();
            /// <summary>
            /// By default nothing is answered, so a synced command times out.
            /// </summary>
            public Func<byte[], byte[]> Reply = frame => null;

            public bool Connected => true;
            public short InputPacketSize => 65;
            public short OutputPacketSize => 65;
            public ushort VendorId => 0;
            public ushort ProductId => 0;
            public string Address => "fake";

            public byte[] Read() => Incoming.TryTake(out var report, 50) ? report : null;

            public bool Write(byte[] data)
            {
                // In the window test the writes come from a background thread, so adding to the
                // list takes a lock.
                lock (Written) Written.Add(data);
                // The reply is queued before Write returns, so it is already waiting when the
                // socket next reads.
                var reply = Reply(data);
                if (reply != null) Send(reply);
                return true;
            }

            public void Send(byte[] frame)
            {
                var report = new byte[InputPacketSize];
                // Copying from index 1 leaves byte 0 at zero, which serves as report ID 0.
                frame.CopyTo(report, 1);
                Incoming.Add(report);
            }

            public void Disconnect() { }
        }

        /// <summary>
        /// A unit frame; byte 5 is the acked sequence in an ack, the status in a reply.
        /// </summary>
        private static byte[] Frame(ushort key, byte sequenceOrStatus, params byte[] payload) =>
            FrameParser.BuildFrame(key, FrameParser.MessageFrame, sequenceOrStatus, payload);

        /// <summary>
        /// Creates a fresh stack for each test; 0x34 is the key the tests later use for
        /// acknowledgement frames.
        /// </summary>
        private static (FakeLink, MessageSocket, CommandQueue, PelnorenCommands) Open(Func<byte[], byte[]> reply)
        {
            var link = new FakeLink { Reply = reply };
            var socket = new MessageSocket(link, 0x34);
            var queue = new CommandQueue(socket);
            return (link, socket, queue, new PelnorenCommands(queue, typeof(TestError)));
        }

        [Fact]
        public void SyncedCommandGetsItsReplyThroughSocketAndQueue()
        {
            // The reply payload 78 56 34 12, read little-endian, gives 0x12345678.
            var (link, socket, queue, commands) = Open(f => Frame(0x0123, 0, 0x78, 0x56, 0x34, 0x12));
            Message raised = null;
            var done = new ManualResetEventSlim();
            // The queue raises MessageReceived even for a reply that a synced command is waiting
            // for.
            queue.MessageReceived += (s, e) => { raised = e.Message; done.Set(); };

            var result = commands.GetParameters<ValueParameters>(0x0123, new ValueParameters { Value = 0x0A0B0C0D }, 1000);

            Assert.Equal(0x12345678u, result.Value);
            // key, payload length, message frame, sequence 0, then the serialized parameters.
            Assert.Equal(new byte[] { 0x23, 0x01, 4, 0, 0, 0, 0x0D, 0x0C, 0x0B, 0x0A }, link.Written[0]);
            Assert.True(done.Wait(1000));
            Assert.Equal(0x0123, raised.Key);
            socket.Disconnect();
        }

        [Fact]
        public void ErrorReplyThrowsAndMissingReplyTimesOut()
        {
            // Only key 0x10 gets an answer, with status 4; every other key gets none.
            var (link, socket, queue, commands) = Open(f => f[0] == 0x10 ? Frame(0x10, 4) : null);

            var error = Assert.Throws<PelnorenResponseErrorException>(() => commands.SendSyncedCommand(0x10, null, 1000));
            Assert.Equal(4, error.PelnorenResponseMessage.ErrorCode);
            Assert.Contains("FileDoesNotExist", error.Message);

            Assert.Throws<TimeoutException>(() => commands.SendSyncedCommand(0x11, null, 200));
            // This call writes its frame twice, so the total is 1 + 1 + 2 = 4 frames.
            Assert.Throws<TimeoutException>(() => commands.SendSyncedCommand(0x11, 0x12, 100, 2));
            Assert.Equal(4, link.Written.Count);
            socket.Disconnect();
        }

        [Fact]
        public void SendsWaitForTheUnitsAckOnceTheWindowIsFull()
        {
            var (link, socket, queue, commands) = Open(f => null);
            var ackTaken = new ManualResetEventSlim();
            socket.MessageReceived += (s, e) => ackTaken.Set();
            // This first command is sent with sequence 0, which the ack below confirms.
            commands.SendAsyncCommand(0x01, null);
            link.Send(Frame(0x34, 0));
            // Frames are handled in the order they arrive, so once this unrelated frame is raised,
            // the ack before it has been processed.
            link.Send(Frame(0x99, 0));
            Assert.True(ackTaken.Wait(1000));
            // Frames 1..64 fill the window; frame 65 waits for an ack.
            var sent = new ManualResetEventSlim();
            new Thread(() =>
            {
                for (var i = 0; i < MessageSocket.AckWindow + 1; i++) commands.SendAsyncCommand(0x01, null);
                sent.Set();
            }) { IsBackground = true }.Start();

            Assert.False(sent.Wait(500));
            // The first command plus the 64 commands that fill the window make 65 written frames;
            // the 65th command of the loop is still blocked.
            Assert.Equal(MessageSocket.AckWindow + 1, link.Written.Count);
            // Acknowledging sequence 32 frees room in the window, so the blocked send can go
            // ahead.
            link.Send(Frame(0x34, 32));
            Assert.True(sent.Wait(2000));
            socket.Disconnect();
        }
    }
}
