using System.IO;
using PelnorenLib.General;
using PelnorenLib.Utils;

namespace PelnorenLib.Hid
{
    /// <summary>
    /// A received message whose payload is read into command parameters.
    /// </summary>
    internal class PelnorenEventMessage
    {
        public Message Message { get; private set; }

        public PelnorenEventMessage(Message message)
        {
            Message = message;
        }

        /// <summary>
        /// The parameters read the whole payload, from its first byte.
        /// </summary>
        public void GetParameters(ICommandParameters parameters)
        {
            GetParameters(Message, parameters);
        }

        public static void GetParameters(Message message, ICommandParameters parameters)
        {
            using (var stream = new MemoryStream(message.Data, false))
            {
                parameters.Deserialize(new EndianBinaryReader(new BinaryReader(stream), false));
            }
        }
    }
}
