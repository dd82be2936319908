/*
 * Event data carrying only the raw bytes of a received file.
 */
using System;

namespace X2Sdk.Communication
{
    internal class FileReceivedEventArgs : EventArgs
    {
        public byte[] FileData { get; set; }
    }
}
