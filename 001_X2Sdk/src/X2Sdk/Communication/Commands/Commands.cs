/*
 * Defines the 16-bit command identifiers and the one-byte error codes used in base unit
 * communication.
 */
namespace X2Sdk.Communication.Commands
{
#pragma warning disable CA1720 // Identifier contains type name
    internal enum BuCommandIds : ushort
    {
        GetVersion = 0x0201,
        /// <summary>
        /// Members without a value count up by one from the member before, so ReadFile is 0x0202
        /// and AsyncEndOfFile is 0x020C.
        /// </summary>
        ReadFile,
        StartOfFile,
        FileData,
        EndOfFile,
        OpenWrite,
        WriteNext,
        CloseFile,
        HostReady,
        DeviceReady,
        AsyncStartOfFile,
        AsyncFileData,
        AsyncEndOfFile,
        ProbeMode = 0x212,
        MuteAsyncFiles,
        SetAck = 0x21A,
        DebugMessage,
        Ack = 0x21d,
        /// <summary>
        /// Pong and LinkedOther follow as 0x2F1 and 0x2F2.
        /// </summary>
        Ping = 0x2f0,
        Pong,
        LinkedOther,
        SetAccessMode = 0x2F4
    }

    internal enum BuErrorCodes : byte
    {
        NoError = 0,
        CmdNotImplemented = 1,
        CmdDoesNotExist = 2,
        Busy = 3,
        FileDoesNotExist = 4,
        EmptyFile = 5,
        FileWriteError = 6,
    }
#pragma warning restore CA1720 // Identifier contains type name
}
