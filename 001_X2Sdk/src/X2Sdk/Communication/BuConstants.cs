namespace X2Sdk.Communication
{
    public static class BuConstants
    {
        /// <summary>
        /// The protocol version
        /// </summary>
        internal const uint ProtocolVersion = 0;

        /// <summary>
        /// The protocol version to receive when a command is not supported
        /// </summary>
        internal const uint ProtocolVersionWhenNotImplemented = 0;

        /// <summary>
        /// The ack interval [packets]
        /// </summary>
        internal const ushort AckInterval = 28;

        /// <summary>
        /// The read file timeout [ms]
        /// </summary>
        internal const int ReadFileTimeout = 60000;
    }
}
