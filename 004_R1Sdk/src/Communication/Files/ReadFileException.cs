/*
 * Exception for a failed file read that carries the FileError along with its message.
 */
using R1Sdk.Exceptions;
using System;

namespace R1Sdk.Communication.Files
{
    public class ReadFileException : Exception
    {
        public FileError Error { get; private set; }

        public ReadFileException(string message, FileError error) : base(message)
        {
            Error = error;
        }
    }
}
