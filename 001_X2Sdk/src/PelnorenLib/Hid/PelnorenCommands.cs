using System;
using System.IO;
using PelnorenLib.General;
using PelnorenLib.Utils;

namespace PelnorenLib.Hid
{
    /// <summary>
    /// Base of the device command sets. A synced command waits for the reply bearing its own key
    /// (or the given reply key); a non-zero status in the reply throws PelnorenResponseErrorException
    /// naming the code from the error enum, no reply in time throws TimeoutException.
    /// </summary>
    internal class PelnorenCommands
    {
        internal const int DefaultTimeout = 2500;

        private readonly ICommandQueue commandQueue;
        private readonly Type errorCodeEnum;

        public PelnorenCommands(ICommandQueue commandQueue, Type errorCodeEnum)
        {
            this.commandQueue = commandQueue;
            this.errorCodeEnum = errorCodeEnum;
        }

        /// <summary>
        /// parameters may be null for a command without payload.
        /// </summary>
        public void SendSyncedCommand(ushort key, ICommandParameters parameters, int timeout)
        {
            SendAndCheck(key, parameters, key, timeout);
        }

        /// <summary>
        /// Sends a command without payload and waits for replyKey, trying up to retries times;
        /// the last timeout is thrown.
        /// </summary>
        public void SendSyncedCommand(ushort key, ushort replyKey, int timeout, int retries)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    SendAndCheck(key, null, replyKey, timeout);
                    return;
                }
                catch (TimeoutException)
                {
                    if (attempt >= retries)
                    {
                        throw;
                    }
                }
            }
        }

        public void SendAsyncCommand(ushort key, ICommandParameters parameters)
        {
            commandQueue.SendAsync(new Message(key, Serialize(parameters)));
        }

        /// <summary>
        /// Reads the whole reply payload into a new T.
        /// </summary>
        public T GetParameters<T>(ushort key, ICommandParameters parameters = null, int timeout = DefaultTimeout)
            where T : ICommandParameters, new()
        {
            var response = SendAndCheck(key, parameters, key, timeout);
            var result = new T();
            response.GetParameters(result);
            return result;
        }

        private PelnorenResponseMessage SendAndCheck(ushort key, ICommandParameters parameters, ushort replyKey, int timeout)
        {
            var reply = commandQueue.SendSynced(new Message(key, Serialize(parameters)), replyKey, timeout);
            var response = new PelnorenResponseMessage(reply);

            if (response.ErrorCode != 0)
            {
                var name = errorCodeEnum != null
                    ? Enum.ToObject(errorCodeEnum, response.ErrorCode).ToString()
                    : response.ErrorCode.ToString();
                throw new PelnorenResponseErrorException($"Command 0x{key:X4} failed: {name} ({response.ErrorCode}).", response);
            }

            return response;
        }

        private static byte[] Serialize(ICommandParameters parameters)
        {
            if (parameters == null)
            {
                return new byte[0];
            }

            using (var stream = new MemoryStream())
            {
                parameters.Serialize(new EndianBinaryWriter(new BinaryWriter(stream), false));
                return stream.ToArray();
            }
        }
    }
}
