/*
 * Derives from BaseException and adds a FileError value, which both constructors set; the second
 * one also keeps an inner exception.
 */
using System;

namespace R1Sdk.Exceptions
{
    public class FileException : BaseException
    {
        /// <summary>
        /// Error has a private setter, so it is fixed at construction.
        /// </summary>
        public FileError Error { get; private set; }

        public FileException(string message, FileError error) : base(message)
        {
            this.Error = error;
        }

        public FileException(string message, FileError error, Exception innerException) : base(message, innerException)
        {
            this.Error = error;
        }
    }
}
