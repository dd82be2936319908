using PelnorenLib.General;

namespace PelnorenLib.Hid
{
    /// <summary>
    /// A reply; the status byte of its frame header is the error code, 0 when the command
    /// succeeded.
    /// </summary>
    internal class PelnorenResponseMessage : PelnorenEventMessage
    {
        public byte ErrorCode { get; private set; }

        public PelnorenResponseMessage(Message message) : base(message)
        {
            ErrorCode = message.Status;
        }
    }
}
