/*
 * Finds base units on the local IPv4 subnets by UDP broadcast. StartSearch runs DoSearch on a
 * worker task; DoSearch clears the shared result list and runs rounds of PerformSearch, raising
 * BaseUnitsDiscovered after each round, until the static end time passes or a cancel is seen, then
 * raises SearchFinished. Each round sends a one-byte query from every local IPv4 address to its
 * subnet broadcast address. ReceiveAsyncCallback collects the replies and adds each new name with
 * the sender's address. The result list and the pending-reply count are shared between the search
 * thread and receive callbacks and guarded by lockObject.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using X2Sdk.Interfaces;

namespace X2Sdk.Discovery
{
    /// <summary>
    /// Discovers base units on the primary subnet.
    /// </summary>
    /// <seealso cref="X2Sdk.Interfaces.IBaseUnitDiscovery" />
    public class HttpBaseUnitDiscovery : IBaseUnitDiscovery
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// UDP port queried on each broadcast address.
        /// </summary>
        private const int port = 2014;
        /// <summary>
        /// Upper bound on how long a round waits for replies before closing its clients.
        /// </summary>
        private const int timeoutMs = 500;
        /// <summary>
        /// Pause after each round before the end time is checked.
        /// </summary>
        private const int waitTimeMs = 2500;

        private readonly object lockObject = new object();
        private readonly Collection<IDiscoveredBaseUnit> baseUnits = new Collection<IDiscoveredBaseUnit>();
        private readonly object searchLock = new object();
        private static readonly object lockEndTime = new object();
        /// <summary>
        /// Number of local addresses still waiting for their first reply in the current round;
        /// PerformSearch resets it and ReceiveAsyncCallback decrements it.
        /// </summary>
        private int clientCount;
        private bool cancellationPending;
        /// <summary>
        /// Static, so it is shared by every instance; a second StartSearch during a search moves
        /// it.
        /// </summary>
        private static DateTime scanEndTime;

        public bool IsSearching { get; private set; }

        public Type DiscoveredBaseUnitType { get { return typeof(HttpDiscoveredBaseUnit); } }

        /// <summary>
        /// Starts a search for <see cref="IDiscoveredBaseUnit">base units</see>.
        /// </summary>
        /// <param name="duration">The duration in seconds the search process shall last. At least one search round is always performed.</param>
        public void StartSearch(int duration = -1)
        {
            // Check and set under one lock, so at most one DoSearch runs per instance; a call
            // during a search only resets the end time to now plus duration, which can also
            // shorten it.
            lock (searchLock)
            {
                if (IsSearching)
                {
                    scanEndTime = DateTime.Now.AddSeconds(duration);
                    return;
                }

                IsSearching = true;
            }

            // Cleared before the task starts, so a cancel from an earlier search does not end this
            // one at its first check.
            cancellationPending = false;
            Task.Run(() => DoSearch(duration));
        }

        /// <summary>
        /// Cancels a search for base units.
        /// </summary>
        public void CancelSearch()
        {
            log.Debug("Canceling ongoing search.");
            // Seen only at the start of each round, so a round in progress finishes, including its
            // sleep.
            cancellationPending = true;
        }

        /// <summary>
        /// Occurs when base units have been discovered.
        /// </summary>
        public event EventHandler<ReadOnlyCollection<IDiscoveredBaseUnit>> BaseUnitsDiscovered;

        /// <summary>
        /// Occurs when a search operation has been finished.
        /// </summary>
        public event EventHandler<ReadOnlyCollection<IDiscoveredBaseUnit>> SearchFinished;

        /// <summary>
        /// Forgets the specified base unit.
        /// </summary>
        /// <param name="name">The name.</param>
        public void ForgetBaseUnit(string name)
        {
            lock (lockObject)
            {
                var baseUnit = baseUnits.FirstOrDefault(x => x.Name == name);
                if (baseUnit != null)
                {
                    baseUnits.Remove(baseUnit);
                }
            }
        }

        /// <summary>
        /// At least one round runs because the end time is tested only after a round. With the
        /// default duration of -1 the end time is one second in the past, so exactly one round
        /// runs; with duration 5 and rounds of about 3 seconds (up to 0.5 s wait plus 2.5 s sleep),
        /// two rounds run.
        /// </summary>
        private void DoSearch(int duration)
        {
            try
            {
                log.Debug("Searching for base units.");

                lock (lockObject)
                {
                    // Results from a previous search are dropped; within one search they
                    // accumulate across rounds.
                    baseUnits.Clear();
                }
                
                lock (lockEndTime)
                {
                    scanEndTime = DateTime.Now.AddSeconds(duration);
                }

                BaseUnitsDiscovered?.Invoke(this, new ReadOnlyCollection<IDiscoveredBaseUnit>(baseUnits)); // Invoke with empty list.

                do
                {
                    if (cancellationPending)
                    {
                        return;
                    }

                    PerformSearch();

                    log.Info($"Invokes BaseUnitsDiscovered with {baseUnits.Count} base units.");
                    // The read-only wrapper shares the live list instead of copying it, so
                    // handlers see later additions made by callbacks.
                    BaseUnitsDiscovered?.Invoke(this, new ReadOnlyCollection<IDiscoveredBaseUnit>(baseUnits));
                    Thread.Sleep(waitTimeMs);
                }
                while (DateTime.Now < scanEndTime);
            }
            finally
            {
                // The finally block also runs on cancel and on exceptions, so IsSearching is
                // cleared and SearchFinished is raised in every case.
                lock (searchLock)
                {
                    IsSearching = false;
                }

                SearchFinished?.Invoke(this, new ReadOnlyCollection<IDiscoveredBaseUnit>(baseUnits));
                log.Debug("Search finished.");
            }
        }

        private void PerformSearch()
        {
            var addresses = GetHostAddresses();
            var clients = new Collection<UdpClient>();
            
            lock (lockObject)
            {
                // Set before any send, so the wait loop below counts down from the number of
                // clients.
                clientCount = addresses.Count;
            }

            foreach (var address in addresses)
            {
                var subnet = address | ~GetSubnetMask(address);

                var ipAddress = new IPAddress(address);
                var groupAddress = new IPEndPoint(new IPAddress(subnet), port);

                // One client per local IPv4 address, bound to that address on an ephemeral port.
                var udpClient = new UdpClient(new IPEndPoint(ipAddress, 0));
                clients.Add(udpClient);
                
                udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, timeoutMs);
                udpClient.Client.ReceiveTimeout = timeoutMs;

                var sendBytes = Encoding.ASCII.GetBytes("*");
                udpClient.Send(sendBytes, sendBytes.Length, groupAddress);

                // Each client posts a single receive, so it records at most the first reply it
                // gets in a round.
                udpClient.BeginReceive(ReceiveAsyncCallback,
                    new Tuple<UdpClient, IPEndPoint>(udpClient, groupAddress));
            }

            var waitFrom = DateTime.Now;
            // Polls every 100 ms until every client has had a reply or 500 ms have passed.
            while (clientCount > 0 && DateTime.Now.Subtract(waitFrom).TotalMilliseconds < timeoutMs)
            {
                Thread.Sleep(100);
            }

            foreach (var udpClient in clients)
            {
                // Closing ends any receive still pending; its callback's EndReceive may then
                // throw, and the callback catches that.
                udpClient.Close();
            }
        }

        private void ReceiveAsyncCallback(IAsyncResult result)
        {
            var state = (Tuple<UdpClient, IPEndPoint>)result.AsyncState;
            var udpClient = state.Item1;
            var groupAddress = state.Item2;

            try
            {
                // Seeded with the broadcast endpoint; EndReceive replaces it with the replying
                // sender's endpoint, whose address is stored.
                var remotePort = groupAddress;
                var recvBuffer = udpClient.EndReceive(result, ref remotePort);
                
                var baseUnitName = Encoding.UTF8.GetString(recvBuffer);
                var address = remotePort.Address;
                
                lock (lockObject)
                {
                    // Decremented before the duplicate check, so a reply from an already known
                    // unit still counts as answered.
                    clientCount--;

                    // Names are the identity: a unit replying again, or on another interface, is
                    // not added twice and keeps its first address.
                    if (baseUnits.Count(unit => unit.Name == baseUnitName) > 0)
                    {
                        return;
                    }

                    baseUnits.Add(new HttpDiscoveredBaseUnit(baseUnitName, address));

                    log.Info("Discovered {0}.", baseUnitName);
                }
            }
            catch (ObjectDisposedException)
            {
                // OK.
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Exception occured when ending asynchronous operation.");
            }
        }

        private static Collection<uint> GetHostAddresses()
        {
            // Uses only the IPv4 addresses resolved for this host's own name; other address
            // families are skipped.
            var hostEntries = Dns.GetHostAddresses(Dns.GetHostName());

            var entries = new Collection<uint>();
            foreach (var entry in hostEntries)
            {
                if (entry.AddressFamily == AddressFamily.InterNetwork)
                {
                    // Packs the four octets into a uint with BitConverter, the same packing
                    // GetSubnetMask uses.
                    entries.Add(BitConverter.ToUInt32(entry.GetAddressBytes(), 0));
                }
            }

            return entries;
        }

        /// <summary>
        /// Returns the IPv4 mask of the network interface that owns the address, packed the same
        /// way.
        /// </summary>
        private static uint GetSubnetMask(uint address)
        {
            var iAddress = new IPAddress(address);
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (var addressInformation in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (addressInformation.Address.AddressFamily == AddressFamily.InterNetwork &&
                        iAddress.Equals(addressInformation.Address))
                    {
                        return BitConverter.ToUInt32(addressInformation.IPv4Mask.GetAddressBytes(), 0);
                    }
                }
            }

            // Fallback when no interface lists this address: keeps the upper three bytes of the
            // packed address, sets the lowest byte to 0xff, and the caller uses the result as the
            // mask.
            return (address & 0xffffff00) | 0xff;
        }
    }
}
