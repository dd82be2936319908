using System;

namespace R1Sdk.Exceptions
{
    /// <summary>
    /// Base class for all exceptions from the SDK.
    /// </summary>
    public class BaseException : Exception
    {
        /// <summary>
        /// The constructors are internal, so only the SDK itself raises these exceptions.
        /// </summary>
        internal BaseException(string message)
            : base(message)
        {
        }

        internal BaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
