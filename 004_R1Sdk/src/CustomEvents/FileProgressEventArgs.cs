using System;

namespace R1Sdk.CustomEvents
{
    internal class FileProgressEventArgs : EventArgs
    {
        public int BytesTranceived { get; set; }

        /// <summary>
        /// Set when the transfer failed; FileReader rethrows it to the caller.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
