using System;

namespace PelnorenLib
{
    /// <summary>
    /// One raw frame as it went to or came from the link (without the report ID byte).
    /// </summary>
    internal class FrameDataEventArgs : EventArgs
    {
        public byte[] FrameData { get; private set; }

        public FrameDataEventArgs(byte[] frameData)
        {
            FrameData = frameData;
        }
    }
}
