using System;

namespace PelnorenLib
{
    /// <summary>
    /// A failure of the socket's link, reported from its reader thread.
    /// </summary>
    internal class SocketExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; private set; }

        public SocketExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
