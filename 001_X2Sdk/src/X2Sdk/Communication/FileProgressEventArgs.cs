/*
 * Reports a file transfer's progress in bytes. A non-null Exception means the transfer failed.
 */
using System;

namespace X2Sdk.Communication
{
    internal class FileProgressEventArgs : EventArgs
    {
        public int BytesTranceived { get; set; }

        public int TotalBytes { get; set; }

        public Exception Exception { get; set; }

        public object UserState { get; set; }
    }
}
