using System;
using System.Collections.Generic;
using System.ComponentModel;
using HidLib;
using HidLib.Bth;
using X2Sdk.Exceptions;
using ConnectionError = X2Sdk.Exceptions.ConnectionError;

namespace X2Sdk.Connections
{
    /// <summary>
    /// Manager for Bluetooth connections between SDK and base unit.
    /// </summary>
    /// <remarks>
    /// This class is a singleton. You can get an instance through <see cref="Instance"/>.
    /// </remarks>
    public class BtConnectionManager
    {
        /// <summary>
        /// Name prefix handed to BthDeviceManager when it is constructed.
        /// </summary>
        private const string buNamePrefix = "X2 Base Unit – ";

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets the singleton instance of this class.
        /// </summary>
        public static BtConnectionManager Instance { get; } = new BtConnectionManager();

        /// <summary>
        /// Keyed by device address. Only CreateConnection adds entries, and a device disconnect
        /// removes them. If an address is already present, Add throws, and that surfaces as a
        /// ConnectionException with an Unknown error.
        /// </summary>
        private readonly Dictionary<string, BtSdkConnection> connections = new Dictionary<string, BtSdkConnection>();

        /// <summary>
        /// Gets a value indicating whether the host has a Bluetooth capable adapter.
        /// </summary>
        public bool IsCapable => DeviceManager.Capable;

        internal BthDeviceManager DeviceManager { get; } = new BthDeviceManager(buNamePrefix);

        /// <summary>
        /// Occurs when the capability of the system changes.
        /// </summary>
        public event Action<bool> CapabilityChanged;

        /// <summary>
        /// Occurs when something goes wrong while communicating with a base unit.
        /// </summary>
        public event Action<string, Exception> BtFailed;

        /// <summary>
        /// Private constructor for the singleton. The handlers stay subscribed for the lifetime of
        /// the process.
        /// </summary>
        private BtConnectionManager()
        {
            DeviceManager.CapabilityChanged += BtDeviceManagerCapabilityChanged;
            DeviceManager.DeviceDisconnected += BtDeviceManagerOnDeviceDisconnected;
        }

        /// <summary>
        /// Starts listening for base units.
        /// </summary>
        public void StartBt()
        {
            DeviceManager.Start();
        }

        /// <summary>
        /// Stops listening for base units.
        /// </summary>
        public void StopBt()
        {
            DeviceManager.Stop();
        }

        /// <summary>
        /// Creates a connection that can used to communicate with a base unit over Bluetooth.
        /// </summary>
        /// <param name="baseUnitName">The name of the base unit you want to connect to.</param>
        /// <param name="address">The MAC address of the base unit.</param>
        /// <returns>An object that can be used to communicate with a base unit.</returns>
        /// <exception cref="ConnectionException">Thrown when a connection cannot be created due to some reason.</exception>
        public BtSdkConnection CreateConnection(string baseUnitName, string address = null)
        {
            log.Debug("Trying to connect to {0}.", baseUnitName);

            try
            {
                var device = DeviceManager.ConnectToDevice(baseUnitName, address);
                var connection = new BtSdkConnection(device, baseUnitName);
                connections.Add(device.Address, connection);
                return connection;
            }
            catch (BtConnectionException e)
            {
                // Only AlreadyConnected keeps its meaning; every other Bluetooth failure becomes
                // Unknown.
                var error = e.Error == BtConnectionError.AlreadyConnected
                    ? ConnectionError.AlreadyConnected
                    : ConnectionError.Unknown;
                throw new ConnectionException(null, e.Message, error);
            }
            catch (Exception e)
            {
                // Any other failure is classified by a Win32 error code. The code is looked for on
                // the exception or its direct inner exception, and is -1 if neither has one.
                var winErrorCode = GetErrorCode(e);
                throw new ConnectionException(null, "Bluetooth connection failure", GetConnectionError(winErrorCode),
                    e);
            }
        }

        private void BtDeviceManagerOnDeviceDisconnected(object sender, EventArgsLinkConnectivity e)
        {
            var device = e.LinkDevice as BthDevice;
            HandleDisconnectedDevice(device.Address);
        }

        /// <summary>
        /// Disconnects of devices that have no connection here are ignored. The connection is
        /// closed before it is removed, so its Closed event fires while it is still in the map.
        /// </summary>
        private void HandleDisconnectedDevice(string macAddress)
        {
            if (!connections.ContainsKey(macAddress))
            {
                return;
            }

            connections[macAddress].Close();
            connections.Remove(macAddress);
        }

        /// <summary>
        /// Only one level of inner exception is inspected. Returns -1 for null or when no
        /// Win32Exception is found.
        /// </summary>
        private static int GetErrorCode(Exception exception)
        {
            if (exception == null)
            {
                return -1;
            }

            if (!(exception is Win32Exception win32Exception))
            {
                win32Exception = exception.InnerException as Win32Exception;
            }

            return win32Exception?.NativeErrorCode ?? -1;
        }

        /// <summary>
        /// Only these two codes map to specific errors. Every other code, including -1, gives
        /// Unknown.
        /// </summary>
        private static ConnectionError GetConnectionError(int errorCode)
        {
            switch (errorCode)
            {
                case 10060:
                    return ConnectionError.BaseUnitDistantOrAdapterNotAttached;
                case 10064:
                    return ConnectionError.BaseUnitConnectedOtherPcBth;
            }

            return ConnectionError.Unknown;
        }

        private void OnBtFailed(string message, Exception exception)
        {
            BtFailed?.Invoke(message, exception);
        }

        /// <summary>
        /// Forwards the adapter's current capability, not a delta.
        /// </summary>
        private void BtDeviceManagerCapabilityChanged(object sender, EventArgs e)
        {
            CapabilityChanged?.Invoke(DeviceManager.Capable);
        }
    }
}
