/*
 * Event data carrying a received file's name and its raw bytes.
 */
using System;

namespace X2Sdk.Communication
{
    internal class AsyncFileReceivedEventArgs : EventArgs
    {
        public string FileName { get; set; }

        public byte[] FileData { get; set; }
    }
}
