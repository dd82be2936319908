/*
 * An exception that carries a Failure code, so catch filters can test the code rather than the
 * message text.
 */
using System;

namespace Seldanor.View.Domain.InstrumentCommunication
{
    public class FailureException : Exception
    {
        public Failure Failure { get; private set; }

        public FailureException(string message, Failure failure, Exception exception = null) : base(message, exception)
        {
            Failure = failure;
        }
    }
}
