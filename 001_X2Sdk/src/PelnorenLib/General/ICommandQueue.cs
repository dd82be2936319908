using System;

namespace PelnorenLib.General
{
    /// <summary>
    /// Sends messages over one socket, pairs replies with the commands waiting for them and passes
    /// every incoming message on.
    /// </summary>
    interface ICommandQueue
    {
        IMessageSocket MessageSocket { get; }

        event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Sends the message and returns the first message with the reply key received after it;
        /// throws TimeoutException when none comes within the timeout.
        /// </summary>
        Message SendSynced(Message message, ushort replyKey, int timeout);

        void SendAsync(Message message);
    }
}
