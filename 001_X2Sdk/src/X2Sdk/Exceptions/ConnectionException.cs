using System;

namespace X2Sdk.Exceptions
{
    /// <summary>
    /// A type of exception that will be thrown on errors relating to connections to base units. Contains an
    /// 'Error' member that can be analyzed.
    /// </summary>
    public class ConnectionException : BaseException
    {
        public ConnectionError Error { get; private set; }

        public Interfaces.ISdkConnection Connection { get; private set; }

        /// <summary>
        /// The failing connection is kept so handlers can tell which base unit the error came from;
        /// it may be null if the caller passes null.
        /// </summary>
        internal ConnectionException(Interfaces.ISdkConnection connection, string message, ConnectionError error)
            : base(message)
        {
            Error = error;
            Connection = connection;
        }

        internal ConnectionException(Interfaces.ISdkConnection connection, string message, ConnectionError error, Exception innerException)
            : base(message, innerException)
        {
            Error = error;
            Connection = connection;
        }
    }
}
