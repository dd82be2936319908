using System;

namespace PelnorenLib.Hid
{
    /// <summary>
    /// The device answered a synced command with a non-zero status.
    /// </summary>
    internal class PelnorenResponseErrorException : Exception
    {
        public PelnorenResponseMessage PelnorenResponseMessage { get; private set; }

        public PelnorenResponseErrorException(string message, PelnorenResponseMessage pelnorenResponseMessage)
            : base(message)
        {
            PelnorenResponseMessage = pelnorenResponseMessage;
        }
    }
}
