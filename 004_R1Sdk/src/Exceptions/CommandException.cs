/*
 * An exception carrying only a message; it derives from System.Exception, not from BaseException.
 */
using System;

namespace R1Sdk.Exceptions
{
    public class CommandException : Exception
    {
        public CommandException(string message) : base(message)
        {
        }
    }
}
