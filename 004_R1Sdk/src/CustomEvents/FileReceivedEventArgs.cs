/*
 * Event data that carries the complete bytes of one received file.
 */
using System;

namespace R1Sdk.CustomEvents
{
    internal class FileReceivedEventArgs : EventArgs
    {
        public byte[] FileData { get; set; }
    }
}
