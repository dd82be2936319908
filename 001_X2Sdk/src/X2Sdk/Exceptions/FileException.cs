using System;
using NLog;

namespace X2Sdk.Exceptions
{
    /// <summary>
    /// A type of exception that will be thrown on errors relating to file reads or writes. Contains an
    /// 'Error' member that can be analyzed.
    /// </summary>
    public class FileException : BaseException
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        
        public FileError Error { get; private set; }

        /// <summary>
        /// Every construction logs the message at Debug level, even if the exception is never
        /// thrown.
        /// </summary>
        public FileException(string message, FileError error)
            : base(message)
        {
            log.Debug("!!FileException!!: " + message);
            Error = error;
        }

        public FileException(string message, FileError error, Exception innerException)
            : base(message, innerException)
        {
            log.Debug("!!FileException!!: " + message);
            Error = error;
        }

    }
}
