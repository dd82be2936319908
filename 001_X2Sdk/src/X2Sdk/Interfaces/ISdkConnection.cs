using System;

namespace X2Sdk.Interfaces
{
    /// <summary>
    /// One connection to a base unit; Open and Close block the caller until done, so avoid calling
    /// them from a UI thread.
    /// </summary>
    public interface ISdkConnection
    {
        /// <summary>
        /// Returns true if the connection is active.
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Open the connection. Blocking operation.
        /// </summary>
        /// <exception cref="BaseUnitException.Error.AlreadyConnected">The connection is already open.</exception>
        /// <exception cref="BaseUnitException.Error.BaseUnitDistantOrAdapterNotAttached">The BU is informing the connection failure is because it is not
        /// anymore in visual region or the USB adapter is not plugged</exception>
        /// <exception cref="BaseUnitException.Error.BaseUnitConnectedOtherPcBth">The BU is informing the connection failure is because it is currently
        /// connected to another PC via Bluetooth.</exception>
        /// <exception cref="BaseUnitException.Error.BaseUnitConnectedOtherPcUsb">The BU is informing the connection failure is because it is currently
        /// connected to another PC via USB.</exception>
        /// <exception cref="BaseUnitException.Error.Unknown">Unknown error.</exception>
        void Open();

        /// <summary>
        /// Close the connection. Blocking operation.
        /// </summary>
        void Close();

        /// <exception cref="FileException.FileError.NotFound">The requested file does not exist.</exception>
        /// <exception cref="FileException.FileError.Unknown">Unknown error.</exception>
        void WriteFile(
            string fileName, byte[] fileData, FileProgressEventHandler progressCallback = null, long? waitTimeoutMs = null);

        /// <exception cref="FileException.FileError.NotFound">The requested file does not exist.</exception>
        /// <exception cref="FileException.FileError.Unknown">Unknown error.</exception>
        byte[] ReadFile(string fileName, FileProgressEventHandler progressCallback = null, long? waitTimeoutMs = null);

        /// <summary>
        /// Callback for when an async file is received.
        /// </summary>
        event FileReceivedEventHandler FileReceived;

        /// <summary>
        /// Raised with the connection that opened, so one handler can serve several connections.
        /// </summary>
        event Action<ISdkConnection> Opened;

        /// <summary>
        /// Raised with the connection that closed, so one handler can serve several connections.
        /// </summary>
        event Action<ISdkConnection> Closed;

        /// <summary>
        /// Raised when a "background" exception is detected on the connection.
        /// </summary>
        event Action<ISdkConnection, Exception> BackgroundException;

        /// <summary>
        /// The address used to connect on the BU.
        /// This is probably an IP format since HTTP is becoming more and more popular.
        /// </summary>
        string Address { get; }

        /// <summary>
        /// The name of the connection, used to identify the adapter on the X2WiTool. It might be a MAC address
        /// but can also be a friendlier name, as the user can choose the name of the connection in the X2 JSON file.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Ignore "async" files, i.e. files not requested the first place.
        /// </summary>
        /// <param name="mute">True to mute, false to unmute.</param>
        void MuteAsyncFiles(bool mute);
    }
}
