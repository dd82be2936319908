using System;

namespace PelnorenLib.Hid
{
    /// <summary>
    /// Message classes, as flags. Data | Time | Connect is 28, the X2 ack interval
    /// (BuConstants.AckInterval).
    /// </summary>
    [Flags]
    internal enum PelnorenMessageClass : ushort
    {
        Data = 4,
        Time = 8,
        Connect = 16
    }
}
