/*
 * Message-level connection over an ILinkDevice. It sends Message objects or text, and raises
 * events for received messages, socket exceptions, frames and text frames in each direction. It
 * also exposes connection state, Disconnect and a bool CheckAccess.
 */
using System;
using HidLib;

namespace PelnorenLib.General
{
    interface IMessageSocket
    {
        event EventHandler<MessageReceivedEventArgs> MessageReceived;
        event EventHandler<SocketExceptionEventArgs> SocketException;
        event EventHandler<FrameDataEventArgs> FrameReceived;
        event EventHandler<FrameDataEventArgs> FrameTransmitted;
        event EventHandler<TextFrameEventArgs> TextFrameReceived;
        event EventHandler<TextFrameEventArgs> TextFrameTransmitted;
        bool Connected { get; }
        ILinkDevice LinkDevice { get; }

        void Disconnect();
        void SendMessage(Message message);
        void SendText(string text);
        bool CheckAccess();
    }
}
