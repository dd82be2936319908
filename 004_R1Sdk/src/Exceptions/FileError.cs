/*
 * Kinds of file failure: missing, empty, read, write, CRC, size and waveform sample shortfall.
 */
namespace R1Sdk.Exceptions
{
    using R1Sdk.Commands;

    public enum FileError
    {
        NotFound,
        EmptyFile,
        ReadError,
        WriteError,
        CrcError,
        FileTooLarge,
        Unknown,
        WaveformNotEnoughSamples
    }
}
