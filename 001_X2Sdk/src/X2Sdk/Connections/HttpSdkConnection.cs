/*
 * Talks to a base unit over its HTTP API through three HttpClients that share one base address but
 * have different timeouts: one for file reads and writes, one for long-polling events, and one for
 * pings and session close. Open checks that the unit is reachable and opens a session, whose id is
 * then sent as a header on every request. It then starts a Pinger and a background thread that
 * turns /events responses into FileReceived events. A transport failure in that thread, in the
 * pinger or in a file call ends in Close, which sets IsOpen to false and so ends the event loop.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using X2Sdk.Communication;
using X2Sdk.Exceptions;
using X2Sdk.Interfaces;

namespace X2Sdk.Connections
{
    /// <summary>
    /// Base unit HTTP API <see cref="ISdkConnection"/>.
    /// </summary>
    public class HttpSdkConnection : ISdkConnection
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private const string sessionOpenUri = "/session/open";
        private const string sessionCloseUri = "/session/close";
        private const string eventsUri = "/events";
        private const string pingUri = "/ping";
        private const string metaUri = "/meta/BaseUnit/identity.xml";
        private const string sessionHeader = "session";

        /// <summary>
        /// Pings must answer within 5 s, and the Pinger waits 5 s between pings, so a dead link is
        /// noticed within about 10 s.
        /// </summary>
        private static readonly TimeSpan pingRequestTimeout = TimeSpan.FromSeconds(5.0);
        private static readonly TimeSpan readWriteTimeout = TimeSpan.FromSeconds(60.0);

        /// <summary>
        /// Upper bound for one /events long-poll; if it is reached, the connection closes (see
        /// AsyncThreadMain).
        /// </summary>
        private static readonly TimeSpan eventTimeout = TimeSpan.FromSeconds(30.0);

        private readonly HttpClient readWriteClient;
        private readonly HttpClient eventClient;
        private readonly HttpClient pingClient;
        private readonly Uri uri;
        /// <summary>
        /// Created once in the constructor, so a second Open would throw from Thread.Start.
        /// </summary>
        private readonly Thread asyncThread;
        private readonly Pinger pinger;

        /// <summary>
        /// Set by the first Close and never cleared, so every later Close returns at once.
        /// </summary>
        private bool isClosing;
        /// <summary>
        /// Read by the event thread; while it is true, events are still fetched but then dropped.
        /// </summary>
        private bool isMuted;

        public bool IsOpen { get; private set; }

        public event FileReceivedEventHandler FileReceived;
        public event Action<ISdkConnection> Opened;
        public event Action<ISdkConnection> Closed;
        public event Action<ISdkConnection, Exception> BackgroundException;

        public string Address => uri.ToString();

        public string Name { get; }

        /// <summary>
        /// Serialises ReadFile and WriteFile so that only one transfer uses readWriteClient at a
        /// time.
        /// </summary>
        private readonly object lockObject = new object();
        private readonly object isClosingLock = new object();

        public HttpSdkConnection(Uri uri, string name = null)
        {
            this.uri = uri ?? throw new ArgumentNullException(nameof(uri));
            Name = name;

#pragma warning disable 618
            readWriteClient = new HttpClient() {BaseAddress = uri, Timeout = readWriteTimeout};
            eventClient = new HttpClient() {BaseAddress = uri, Timeout = eventTimeout};
            pingClient = new HttpClient() {BaseAddress = uri, Timeout = pingRequestTimeout};
#pragma warning restore 618

            // Asks the unit to drop the TCP connection after each response. The session header is
            // appended later by InitializeConnection.
            AddHeaderToClients("Connection", "close");

            // A background thread, so a blocked long-poll does not keep the process alive.
            asyncThread = new Thread(AsyncThreadMain) {IsBackground = true};

            // Wait rethrows failures as AggregateException, which the Pinger counts as a failed
            // ping. GetAsync does not throw on an HTTP error status, so only transport errors and
            // the 5 s timeout count.
            pinger = new Pinger(() => pingClient.GetAsync(pingUri).Wait());
            pinger.PingFailed += (_, __) => Close();
        }

        public HttpSdkConnection(IPAddress address, string name = null) : this(new Uri($"http://{address}:8080"), name)
        {
        }

        public void Open()
        {
            log.Info("Attempting to connect to {0}.", uri);

            try
            {
                InitializeConnection();
                // IsOpen must be true before the thread starts, or its while (IsOpen) loop would
                // exit at once.
                IsOpen = true;
                asyncThread.Start();
                log.Info("Connected to {0}.", uri);
            }
            catch (Exception e)
            {
                // Every failure counts as unreachable unless it is an Incompatible
                // HttpConnectionException. For example, if /ping returns an error status but
                // identity.xml returns 200, the result is BaseUnitNotCompatibleHttp.
                var error =
                    ConnectionError.BaseUnitUnreachableHttp;
                var message = string.Empty;
                if (e is HttpConnectionException exc)
                {
                    message = exc.Error.ToString();
                }

                if (e is HttpConnectionException ex && ex.Error == HttpConnectionError.Incompatible)
                {
                    error = ConnectionError.BaseUnitNotCompatibleHttp;
                }

                var connectionErrorMessage = $"Unable to connect to {uri}: {e.Message} ({message}).";
                log.Error(connectionErrorMessage);
                // This raises Closed even though Opened never fired, and it leaves the instance
                // closed for good.
                Close();

                throw new ConnectionException(this, connectionErrorMessage, error);
            }

            Opened?.Invoke(this);
        }

        public void Close()
        {
            try
            {
                lock (isClosingLock)
                {
                    if (isClosing)
                    {
                        return;
                    }

                    isClosing = true;
                }

                try
                {
                    // Ends the server session on pingClient, whose 5 s timeout limits how long
                    // Close can block here. Errors are ignored so that teardown always goes on.
                    pingClient
                        .GetAsync(
                            sessionCloseUri)
                        .Wait();
                }
                catch
                {
                    // Ignore exceptions on Close
                }

                try
                {
                    pinger.Stop();
                }
                catch
                {
                }

                log.Info("Closing connection to {0}.", uri);
                // Clearing IsOpen lets the event thread leave its loop after its current request.
                // Any exception it then gets from a disposed client only leads to another Close,
                // which returns at once.
                IsOpen = false;
                eventClient.Dispose();
                readWriteClient.Dispose();
                Closed?.Invoke(this);
            }
            catch (Exception e)
            {
                // Close never throws; unexpected failures are only logged.
                log.Info("Exception when closing connection: {0}", e.Message);
            }
        }

        public void WriteFile(string fileName, byte[] fileData, FileProgressEventHandler progressCallback = null,
            long? waitTimeoutMs = null)
        {
            if (progressCallback != null)
            {
                // Progress is reported only as 0 and as 100 of 100, because the whole file goes in
                // one request.
                progressCallback(fileName, 0, 100);
            }

            try
            {
                lock (lockObject)
                {
                    // fileName is resolved against the base address, so the raw bytes are posted
                    // to that file's URL.
                    var response = readWriteClient.PostAsync(fileName, new ByteArrayContent(fileData)).Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        // The unit refused the file; the connection stays open, as for a refused read.
                        throw new FileException($"Writing {fileName} failed with status {(int)response.StatusCode}.", FileError.WriteError);
                    }
                }
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.ReceiveFailure)
            {
                // Ignore and continue.
            }
            catch (FileException)
            {
                // A refused file is rethrown as it is and the connection stays open; the general
                // catch below would close it.
                throw;
            }
            catch (Exception e)
            {
                string message = $"An unknown error occured when writing {fileName}.";
                log.Error(message);
                // Any other failure, such as hitting the 60 s timeout, is treated as a lost link,
                // so the connection closes before the exception is thrown.
                Close();
                throw new FileException(message, FileError.Unknown, e);
            }

            log.Debug("Wrote file {0}.", fileName);

            if (progressCallback != null)
            {
                progressCallback(fileName, 100, 100);
            }
        }

        public byte[] ReadFile(string fileName, FileProgressEventHandler progressCallback = null, long? waitTimeoutMs = null)
        {
            if (progressCallback != null)
            {
                progressCallback(fileName, 0, 100);
            }

            try
            {
                byte[] data;
                lock (lockObject)
                {
                    // The whole body is buffered inside the lock, so the next transfer cannot
                    // start until this one is fully read.
                    var response = readWriteClient.GetAsync(fileName).Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        // The unit answers a missing file with an error status; its body is not file data.
                        throw new FileException($"Reading {fileName} failed with status {(int)response.StatusCode}.",
                            response.StatusCode == HttpStatusCode.NotFound ? FileError.NotFound : FileError.ReadError);
                    }

                    data = response.Content.ReadAsByteArrayAsync().Result;
                }

                log.Debug("Read file {0}.", fileName);

                // If a ping running alongside this read fails, the Pinger ignores it instead of
                // closing the connection.
                pinger?.IgnoreCurrentPing();

                if (progressCallback != null)
                {
                    progressCallback(fileName, 100, 100);
                }

                return data;
            }
            catch (FileException)
            {
                // Status-code failures keep the connection open; only the failures caught below
                // close it.
                throw;
            }
            catch (Exception e)
            {
                string message = $"An error occured reading {fileName}.";
                log.Error(message);
                Close();
                throw new FileException(message, FileError.Unknown, e);
            }
        }

        public void MuteAsyncFiles(bool mute)
        {
            // Only a local flag: the unit keeps sending events, and AsyncThreadMain drops them.
            isMuted = mute;
        }


        /// <summary>
        /// Long-polls /events until IsOpen turns false. A success response carries one event file,
        /// with its name in the Location header and its contents in the body. Error statuses and
        /// 204 No Content just start the next poll at once. Every exception closes the connection,
        /// which ends the loop.
        /// </summary>
        private void AsyncThreadMain()
        {
            while (IsOpen)
            {
                try
                {
                    var response = eventClient.GetAsync(eventsUri).Result;
                    if (!response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NoContent)
                    {
                        continue;
                    }

                    var eventFile = response.Headers.Location.OriginalString;
                    var eventData = response.Content.ReadAsByteArrayAsync().Result;
                    if (!isMuted)
                    {
                        // A received event shows the link is alive, so a ping failing at the same
                        // time is ignored.
                        pinger?.IgnoreCurrentPing();
                        FileReceived?.Invoke(eventFile, eventData);
                    }
                }
                catch (WebException)
                {
                    log.Warn("Could not read from event file, closing connection to {0}.", uri);
                    Close();
                }
                catch (AggregateException e) when (e.InnerException is TaskCanceledException)
                {
                    // A request that runs past eventTimeout is cancelled by HttpClient and arrives
                    // here wrapped by Result, so 30 s without any event closes the connection.
                    log.Info("Closing connection to {0}.", uri);
                    Close();
                }
                catch (Exception e)
                {
                    log.Warn(e, "Unexpected error, closing connection to {0}.", uri);
                    Close();
                }
            }
        }

        /// <summary>
        /// Tells unreachable, incompatible and unknown units apart before it opens a session. A
        /// transport failure on /ping means Unreachable. A /ping error status with a readable
        /// identity.xml means Incompatible, and if identity.xml fails too, the result is Unknown.
        /// </summary>
        private void InitializeConnection()
        {
            bool pingSuccess;
            try
            {
                pingSuccess = pingClient.GetAsync(pingUri).Result.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                throw new HttpConnectionException(HttpConnectionError.Unreachable);
            }

            if (!pingSuccess)
            {
                var metaResponse = pingClient.GetAsync(metaUri).Result;
                if (!metaResponse.IsSuccessStatusCode)
                {
                    throw new HttpConnectionException(HttpConnectionError.Unknown);
                }

                throw new HttpConnectionException(HttpConnectionError.Incompatible);
            }

            // The body returned by /session/open is the session id. It is attached to all three
            // clients so that every later read, write, event poll and ping carries it.
            string sessionId = readWriteClient.GetStringAsync(sessionOpenUri).Result;
            AddHeaderToClients(sessionHeader, sessionId);

            // Pinging starts only once the session header is set.
            pinger.Start();
        }

        /// <summary>
        /// DefaultRequestHeaders.Add appends, so each header name must be added only once; here
        /// that is Connection in the constructor and session in InitializeConnection.
        /// </summary>
        private void AddHeaderToClients(string headerName, string headerValue)
        {
            readWriteClient.DefaultRequestHeaders.Add(headerName, headerValue);
            eventClient.DefaultRequestHeaders.Add(headerName, headerValue);
            pingClient.DefaultRequestHeaders.Add(headerName, headerValue);
        }
    }
}
