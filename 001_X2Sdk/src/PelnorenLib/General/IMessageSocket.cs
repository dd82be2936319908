/*
 * Contract for a message-level socket over an ILinkDevice. It sends Message objects or plain text
 * and raises events for received messages, for raw and text frames in both directions, and for
 * socket exceptions. It also exposes connection state, Disconnect and CheckAccess.
 */
using System;
using HidLib;

namespace PelnorenLib.General
{
    interface IMessageSocket
    {
        bool Connected { get; }
        ILinkDevice LinkDevice { get; }

        event EventHandler<MessageReceivedEventArgs> MessageReceived;
        event EventHandler<SocketExceptionEventArgs> SocketException;
        event EventHandler<FrameDataEventArgs> FrameReceived;
        event EventHandler<FrameDataEventArgs> FrameTransmitted;
        event EventHandler<TextFrameEventArgs> TextFrameReceived;
        event EventHandler<TextFrameEventArgs> TextFrameTransmitted;

        void Disconnect();
        void SendMessage(Message message);
        void SendText(String text);

        bool CheckAccess();
    }
}
