/*
 * Tests BaseUnit over HttpSdkConnection against an HttpListener on a free loopback port. The
 * listener answers GETs from a fixed path table and records POST bodies. It serves /events as a
 * long poll fed by a queue the tests fill. Serve accepts requests on a background task and answers
 * each one on its own task. Answer's replies drive the cases under test: 404 for unknown paths,
 * 400 for rejected writes, 204 when no event is queued, and a Location header that names each
 * event's path. The connection is opened in the constructor and closed, together with the
 * listener, in Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using X2Sdk.Connections;
using X2Sdk.Devices;
using X2Sdk.Exceptions;
using X2Sdk.Models;
using Xunit;

namespace X2Sdk.Tests
{
    /// <summary>
    /// BaseUnit over HttpSdkConnection against a base unit's HTTP API served on 127.0.0.1.
    /// </summary>
    public class HttpBaseUnitTests : IDisposable
    {
        /// <summary>
        /// One range setting with value 1. ChangedSensorSettingIsWrittenBack changes it and checks
        /// the posted copy.
        /// </summary>
        private const string Settings =
            "<Settings probeKey=\"Rf\"><RangeSetting key=\"Delay\" name=\"Delay\" min=\"0\" step=\"0.5\" max=\"10\" unit=\"s\"><Value>1</Value></RangeSetting></Settings>";

        /// <summary>
        /// GET paths the server knows; any other GET gets a 404.
        /// </summary>
        private readonly Dictionary<string, string> files = new Dictionary<string, string>
        {
            ["/ping"] = "",
            ["/session/open"] = "session-1",
            ["/session/close"] = "",
            ["/meta/BaseUnit/identity.xml"] = "<MetaInfo><Identity name=\"X2\" articleNumber=\"A1\" serialNumber=\"SN123\" uniqueId=\"U1\"/></MetaInfo>",
            ["/meta/BaseUnit/firmware.xml"] = "<MetaInfo><Firmware name=\"fw\" versionCode=\"4\" versionName=\"1.4\" pcInterfaceGeneration=\"4\"/></MetaInfo>",
            ["/settings/probesettings.xml"] = Settings,
        };

        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Pending events as (path, body) pairs, handed out one per /events request in the order
        /// they were added.
        /// </summary>
        private readonly BlockingCollection<Tuple<string, byte[]>> events = new BlockingCollection<Tuple<string, byte[]>>();
        /// <summary>
        /// Last body posted to each path, kept so tests can inspect what was written.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte[]> posted = new ConcurrentDictionary<string, byte[]>();
        private readonly HttpSdkConnection connection;
        /// <summary>
        /// Set on the test thread and read on request tasks, hence volatile.
        /// </summary>
        private volatile bool rejectWrites;
        private readonly BaseUnit baseUnit;

        public HttpBaseUnitTests()
        {
            // Binding to port 0 picks a free port, which is released and then handed to
            // HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The server runs on a background task so the constructor can go on to open the
            // connection.
            Task.Run(() => Serve());

            connection = new HttpSdkConnection(new Uri($"http://127.0.0.1:{port}"), "test unit");
            // BaseUnit is created before Open. The first test reads identity, firmware and the
            // keepalive post right after Open, without waiting.
            baseUnit = new BaseUnit(connection);
            connection.Open();
        }

        public void Dispose()
        {
            connection.Close();
            listener.Close();
        }

        [Fact]
        public async Task OpenReadsIdentityAndMeasurementEventArrives()
        {
            Assert.True(connection.IsOpen);
            Assert.Equal("SN123", baseUnit.Identity.SerialNumber);
            Assert.Equal("4", baseUnit.Firmware.VersionCode);
            // 2147483647 is int.MaxValue.
            Assert.Equal("<KeepAlive>2147483647</KeepAlive>", Encoding.UTF8.GetString(posted["/keepalive.xml"]));

            // Each float's BitConverter bytes are reversed, which on a little-endian host gives
            // big-endian order; the assertion expects them decoded back to 1.5 and -2.
            var samples = new[] { 1.5f, -2f }.SelectMany(f => BitConverter.GetBytes(f).Reverse()).ToArray();
            var received = new TaskCompletionSource<Measurement>();
            baseUnit.MeasurementReceived += m => received.TrySetResult(m);
            var disconnected = new List<Sensor>();
            baseUnit.SensorDisconnected += disconnected.Add;
            // The probe-state event is queued before the measurement, and the test expects it to
            // raise no SensorDisconnected.
            events.Add(Tuple.Create("/probestate/probestate.xml", Encoding.UTF8.GetBytes("<ProbeState key=\"Rf\" name=\"RF\" type=\"Rf\"><Disconnected/></ProbeState>")));
            events.Add(Tuple.Create("/measurement/measurement.xml", Encoding.UTF8.GetBytes(
                "<Measurement id=\"7\" dateTime=\"2020-01-02T03:04:05\" type=\"Completed\" probeKey=\"Rf\" probeName=\"RF\"><Items>" +
                "<Item key=\"Kvp\" name=\"kVp\"><ScaledValue unit=\"kV\"><Value digits=\"1\">80.5</Value></ScaledValue><UnscaledValue unit=\"kV\"/>" +
                "<Waveform sampleRate=\"1000\" timeOrigin=\"0\" unit=\"kV\"><Samples>" + Convert.ToBase64String(samples) + "</Samples></Waveform></Item>" +
                "</Items><Settings><Setting name=\"Measurement\">Normal</Setting></Settings></Measurement>")));

            // Bounds the wait at 10 s so a missing event fails the test instead of hanging it.
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(10000)));
            var measurement = await received.Task;
            Assert.Equal(MeasurementType.Completed, measurement.Type);
            Assert.Equal(80.5m, measurement["Kvp"].ScaledValue.Value);
            Assert.Equal(new[] { 1.5f, -2f }, measurement["Kvp"].Waveform.Samples);
            Assert.Empty(disconnected);
        }

        [Fact]
        public void ChangedSensorSettingIsWrittenBack()
        {
            var settings = baseUnit.SensorSettings;
            // Changes the value from 1 to 2.5 before assigning the settings back.
            settings.RangeSettings.Single().Value = 2.5;
            baseUnit.SensorSettings = settings;

            var written = Encoding.UTF8.GetString(posted["/settings/probesettings.xml"]);
            Assert.Contains("<Value>2.5</Value>", written);
            Assert.Contains("probeKey=\"Rf\"", written);

            // A write the unit refuses is a write error, not a success.
            rejectWrites = true;
            // The server now answers the POST with 400, which must come out as WriteError while
            // the connection stays open.
            var e = Assert.Throws<FileException>(() => baseUnit.SensorSettings = settings);
            Assert.Equal(FileError.WriteError, e.Error);
            Assert.True(connection.IsOpen);
        }

        [Fact]
        public void MissingFileGivesNotFoundAndKeepsConnection()
        {
            // No session path is in the table, so the server answers 404.
            var e = Assert.Throws<FileException>(() => baseUnit.ReadSession("99"));
            Assert.Equal(FileError.NotFound, e.Error);
            Assert.True(connection.IsOpen);
        }

        private void Serve()
        {
            // Dispose closes the listener, which makes GetContext throw and ends this loop.
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                // Each request is answered on its own task so a long-polling /events request does
                // not hold up other requests.
                Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            var response = context.Response;
            byte[] body = null;
            if (context.Request.HttpMethod == "POST")
            {
                var stream = new MemoryStream();
                context.Request.InputStream.CopyTo(stream);
                // The body is recorded even when the write is then refused with 400.
                posted[path] = stream.ToArray();
                body = new byte[0];
                if (rejectWrites)
                {
                    response.StatusCode = 400;
                }
            }
            else if (path == "/events")
            {
                // Holds the request up to 500 ms for an event; if none arrives, it answers 204
                // with no body.
                if (events.TryTake(out var e, 500))
                {
                    // The event's path goes out as the Location header, and its content goes out
                    // as the response body.
                    response.RedirectLocation = e.Item1;
                    body = e.Item2;
                }
                else
                {
                    response.StatusCode = 204;
                }
            }
            else if (files.TryGetValue(path, out var file))
            {
                body = Encoding.UTF8.GetBytes(file);
            }
            else
            {
                response.StatusCode = 404;
                body = Encoding.UTF8.GetBytes("Not found");
            }

            // body stays null only in the 204 case, where nothing is written before closing.
            if (body != null)
            {
                response.OutputStream.Write(body, 0, body.Length);
            }

            response.Close();
        }
    }
}
