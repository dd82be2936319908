/*
 * Declares the kernel32 entry points and flag values needed to open a device path for overlapped
 * access and to read, write, wait on and cancel such transfers. The constants are passed as the
 * raw DWORD arguments of these calls, and SetLastError on every import lets callers read the Win32
 * error code, such as ErrorIoPending, through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace HidLib
{
    /// <summary>
    /// kernel32 file and event functions for overlapped HID report transfers (Windows only).
    /// </summary>
    internal static class FileIO
    {
        /// <summary>
        /// Passed in CreateFile's flags to open the handle for asynchronous I/O, so ReadFile and
        /// WriteFile can return before the transfer completes.
        /// </summary>
        internal const Int32 FileFlagOverlapped = 0x40000000;
        internal const Int32 FileShareRead = 1;
        internal const Int32 FileShareWrite = 2;
        internal const UInt32 GenericRead = 0x80000000;
        internal const UInt32 GenericWrite = 0x40000000;
        internal const Int32 InvalidHandleValue = -1;
        internal const Int32 OpenExisting = 3;
        /// <summary>
        /// Value WaitForSingleObject returns when the wait ran out before the object was signalled;
        /// WaitObject0 means it was signalled.
        /// </summary>
        internal const Int32 WaitTimeout = 0x102;
        internal const Int32 WaitObject0 = 0;
        /// <summary>
        /// Last error after ReadFile or WriteFile returns false on an overlapped handle when the
        /// transfer was queued rather than failed.
        /// </summary>
        internal const Int32 ErrorIoPending = 997;

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern Boolean CancelIo(SafeFileHandle hFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern Boolean CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr CreateEvent(IntPtr securityAttributes, Boolean bManualReset, Boolean bInitialState, String lpName);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern SafeFileHandle CreateFile(String lpFileName, UInt32 dwDesiredAccess, Int32 dwShareMode, IntPtr lpSecurityAttributes, Int32 dwCreationDisposition, Int32 dwFlagsAndAttributes, Int32 hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern Boolean GetOverlappedResult(SafeFileHandle hFile, IntPtr lpOverlapped, ref Int32 lpNumberOfBytesTransferred, Boolean bWait);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern Boolean ReadFile(SafeFileHandle hFile, IntPtr lpBuffer, Int32 nNumberOfBytesToRead, ref Int32 lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern Int32 WaitForSingleObject(IntPtr hHandle, Int32 dwMilliseconds);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern Boolean WriteFile(SafeFileHandle hFile, IntPtr lpBuffer, Int32 nNumberOfBytesToWrite, ref Int32 lpNumberOfBytesWritten, IntPtr lpOverlapped);
    }
}
