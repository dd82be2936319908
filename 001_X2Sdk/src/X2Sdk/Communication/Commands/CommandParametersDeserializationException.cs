/*
 * Exception type for payload deserialization failures; it only passes a message to Exception.
 */
using System;
using PelnorenLib.Hid;

namespace X2Sdk.Communication.Commands
{
    class CommandParametersDeserializationException : Exception
    {
        public CommandParametersDeserializationException(string message)
            : base(message)
        {
        }
    }
}
