/*
 * Maps an ErrorCode to the FileError used in file exceptions. Five codes have their own FileError,
 * and every other code becomes FileError.Unknown through the default branch.
 */
using R1Sdk.Exceptions;

namespace R1Sdk.Models
{
    public static class ErrorCodeExtensions
    {
        public static R1Sdk.Exceptions.FileError ToFileError(this ErrorCode errorCode)
        {
            switch (errorCode)
            {
                case ErrorCode.FileDoesNotExist:
                    return R1Sdk.Exceptions.FileError.NotFound;
                case ErrorCode.EmptyFile:
                    return R1Sdk.Exceptions.FileError.EmptyFile;
                case ErrorCode.FileWriteError:
                    return R1Sdk.Exceptions.FileError.WriteError;
                case ErrorCode.NotEnoughFileSpace:
                    return R1Sdk.Exceptions.FileError.FileTooLarge;
                // MeasurementCorrupted maps to CrcError, not to ReadError, so it is reported as a
                // checksum failure.
                case ErrorCode.MeasurementCorrupted:
                    return R1Sdk.Exceptions.FileError.CrcError;
                default:
                    return R1Sdk.Exceptions.FileError.Unknown;
            }
        }
    }
}
