/*
 * Device status codes and report selection flags. ErrorCode is byte-sized with Success as zero and
 * the failures numbered upward. ReportFlags is a bit set, one bit per report kind, combined with |
 * and sent as a uint.
 */
using System;
using PelnorenLib.Utils;
using R1Sdk.Commands;

namespace R1Sdk.Models
{
    public enum ErrorCode : byte
    {
        Success = 0,
        CommandNotImplemented = 1,
        CommandDoesNotExist = 2,
        Busy = 3,
        TempOutOfRange = 4,
        FileDoesNotExist = 5,
        EmptyFile = 6,
        FileWriteError = 7,
        ParameterError = 8,
        NotEnoughFileSpace = 9,
        CmdFailed = 10,
        Aborted = 11,
        SettingDoesNotExist = 12,
        SettingOutOfRange = 13,
        FileModeError = 14,
        NotInitialized = 15,
        BufferOverrun = 16,
        SessionDoesNotExist = 17,
        MeasurementDoesNotExist = 18,
        MeasurementCorrupted = 19,
        CfNotAvailable = 20
    }

    /// <summary>
    /// Each member is its own bit, so any mix is valid. For example, Diode | Gm | Bar is 1 + 2 + 8
    /// = 11.
    /// </summary>
    [Flags]
    public enum ReportFlags : uint
    {
        Diode         = 1 << 0,
        Gm            = 1 << 1,
        Measurement   = 1 << 2,
        Bar           = 1 << 3,
        Adjustment    = 1 << 4,
        CfPreview     = 1 << 5
    }
}
