/*
 * An exception that carries a BtConnectionError value, set once by the constructor, beside its
 * message.
 */
using System;

namespace HidLib.Bth
{
    internal class BtConnectionException : Exception
    {
        public BtConnectionError Error { get; private set; }

        public BtConnectionException(string message, BtConnectionError error)
            : base(message)
        {
            Error = error;
        }
    }
}
