/*
 * Exception carrying a FileError category, such as ReadError or CrcError raised by
 * ReadFileBuilder.
 */
using System;
using PelnorenLib.Hid;
using X2Sdk.Exceptions;

namespace X2Sdk.Communication.Files
{
    class ReadFileException : Exception
    {
        public FileError Error { get; private set; }

        public ReadFileException(string message, FileError error) : base(message)
        {
            this.Error = error;
        }
    }
}
