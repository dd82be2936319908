/*
 * Event data that carries one received Message to the handlers of a receive event.
 */
using System;
using PelnorenLib.General;

namespace PelnorenLib
{
    internal class MessageReceivedEventArgs : EventArgs
    {
        public Message Message { get; private set; }

        public MessageReceivedEventArgs(Message message)
        {
            Message = message;
        }
    }
}
