using PelnorenLib.General;

namespace PelnorenLib.Hid
{
    /// <summary>
    /// A reply; its first payload byte is the status, 0 when the command succeeded. An empty reply
    /// counts as success.
    /// </summary>
    internal class PelnorenResponseMessage : PelnorenEventMessage
    {
        public byte ErrorCode { get; private set; }

        public PelnorenResponseMessage(Message message) : base(message)
        {
            ErrorCode = message.Data.Length > 0 ? message.Data[0] : (byte)0;
        }
    }
}
