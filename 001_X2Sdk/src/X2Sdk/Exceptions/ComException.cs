using System;

namespace X2Sdk.Exceptions
{
    /// <summary>
    /// The exception that is thrown when an error during communication occur.
    /// </summary>
    public class ComException : BaseException
    {
        /// <summary>
        /// Callers can inspect this communication error code instead of parsing the message.
        /// </summary>
        public ComError Error { get; private set; }

        internal ComException(string message, ComError error)
            : base(message)
        {
            Error = error;
        }

        internal ComException(string message, ComError error, Exception innerException)
            : base(message, innerException)
        {
            Error = error;
        }
    }
}
