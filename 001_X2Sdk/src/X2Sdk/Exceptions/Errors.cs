/*
 * Defines public error kinds for scanning, connecting and file transfer.
 */
namespace X2Sdk.Exceptions
{
    public enum ComError
    {
        ScanTimeOut
    }

    public enum ConnectionError
    {
        AlreadyConnected,
        Unknown,
        BaseUnitDistantOrAdapterNotAttached,
        BaseUnitConnectedOtherPcBth,
        BaseUnitConnectedOtherPcUsb,
        BaseUnitNotCompatibleHttp,
        BaseUnitUnreachableHttp,
        /// <summary>
        /// Alias members reuse an existing value, so ConnectionAlreadyCreated and AlreadyConnected
        /// compare equal and cannot be told apart at run time.
        /// </summary>
        ConnectionAlreadyCreated = AlreadyConnected,
        InvalidIpAddress = BaseUnitNotCompatibleHttp,
        EthernetUnreachable = BaseUnitUnreachableHttp
    }

    public enum FileError
    {
        NotFound,
        EmptyFile,
        ReadError,
        WriteError,
        CrcError,
        Unknown
    }
}
