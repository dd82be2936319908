/*
 * Read-only event data for a connection failure: the instrument name, the Failure code, the
 * causing exception, the connection type and, optionally, the address. ConnectionsHandler builds
 * one of these in each connection catch branch.
 */
using System;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class InstrumentFailureArgs : EventArgs
    {
        public InstrumentFailureArgs(string instrumentName, Failure failure, Exception exception, ConnectionType connectionType, string connectionAddress = null)
        {
            InstrumentName = instrumentName;
            Failure = failure;
            Exception = exception;
            ConnectionType = connectionType;
            // The address is null when the caller leaves it out.
            ConnectionAddress = connectionAddress;
        }

        public string InstrumentName { get; }
        public Failure Failure { get; }
        public Exception Exception { get; }

        public ConnectionType ConnectionType { get; }
        public string ConnectionAddress { get; }
    }
}
