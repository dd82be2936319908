/*
 * Talks to one Windows HID device path through hid.dll and overlapped file handles. The
 * constructor validates its arguments and opens a query handle. Only when the reported vendor and
 * product ids match does it raise the driver's input buffer count to 512 and call
 * CreateReadAndWriteHandles, which reads the report sizes and opens separate overlapped read and
 * write handles. Read and Write each move one report through TransferOverlapped with a timeout,
 * and Write first builds a header that depends on the protocol mode. The deviceDetected flag is
 * shared: a failed interrupt read closes every handle and clears it, after which Write returns
 * false.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using PelnorenLib.General;

namespace HidLib
{
    internal sealed class Hid
    {
        private const string ModuleName = "Hid";
        /// <summary>
        /// Opened with no read or write access, so it serves the attribute, capability and
        /// buffer-count queries; it is closed again when the ids do not match.
        /// </summary>
        private readonly SafeFileHandle hidHandle;
        /// <summary>
        /// Both stay null when the constructor returns early, and both are closed if either fails
        /// to open.
        /// </summary>
        private SafeFileHandle readHandle;
        private SafeFileHandle writeHandle;
        private readonly string devicePathName;
        private readonly CommunicationProtocolMode communicationProtocolMode;

        /// <summary>
        /// Starts true and is cleared only by a failed interrupt read, which also closes the
        /// handles; Write checks it first, Read does not.
        /// </summary>
        bool deviceDetected = true;

        /// <summary>
        /// Both structs stay zeroed until the native calls fill them, so ids and report lengths
        /// read as 0 before a successful open.
        /// </summary>
        HidpCaps capabilities;
        HiddAttributes deviceAttributes;

        /// <summary>
        /// Replaced with a fresh array on each Read and passed by ref into the transfer, so
        /// InputReportBuffer holds the last report read.
        /// </summary>
        byte[] inputReportBuffer;

        internal const Int16 HidPInput = 0;
        internal const Int16 HidPOutput = 1;
        internal const Int16 HidPFeature = 2;

        /// <summary>
        /// Size of one native HIDP_VALUE_CAPS record.
        /// </summary>
        private const int HidpValueCapsLength = 72;

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_FlushQueue(SafeFileHandle hidDeviceObject);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_FreePreparsedData(
            IntPtr preparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetAttributes(
            SafeFileHandle hidDeviceObject,
            ref HiddAttributes attributes);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetFeature(
            SafeFileHandle hidDeviceObject,
            byte[] lpReportBuffer,
            Int32 reportBufferLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetInputReport(
            SafeFileHandle hidDeviceObject,
            byte[] lpReportBuffer,
            Int32 reportBufferLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern void HidD_GetHidGuid(
            ref Guid hidGuid);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern Boolean HidD_GetNumInputBuffers(
            SafeFileHandle hidDeviceObject,
            ref Int32 numberBuffers);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern bool HidD_GetPreparsedData(
            SafeFileHandle hidDeviceObject,
            ref IntPtr preparsedData);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern Boolean HidD_SetFeature(
            SafeFileHandle hidDeviceObject,
            Byte[] lpReportBuffer,
            Int32 reportBufferLength);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern Boolean HidD_SetNumInputBuffers(
            SafeFileHandle hidDeviceObject,
            Int32 numberBuffers);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern Boolean HidD_SetOutputReport(
            SafeFileHandle hidDeviceObject,
            Byte[] lpReportBuffer,
            Int32 reportBufferLength);

        /// <summary>
        /// Returns a status code rather than a bool; GetDeviceCapabilities treats any nonzero
        /// result as success.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        internal static extern Int32 HidP_GetCaps(
            IntPtr preparsedData,
            ref HidpCaps capabilities);

        [DllImport("hid.dll", SetLastError = true)]
        internal static extern Int32 HidP_GetValueCaps(
            Int32 reportType,
            Byte[] valueCaps,
            ref Int32 valueCapsLength,
            IntPtr preparsedData);

        #region Properties

        /// <summary>
        /// True only when the ids matched and both transfer handles opened; Disconnect sets it back
        /// to false.
        /// </summary>
        public bool Connected { get; private set; }

        public ushort VendorId => deviceAttributes.VendorID;

        public ushort ProductId => deviceAttributes.ProductID;

        /// <summary>
        /// Report lengths come from HidP_GetCaps; while they are 0, Read and Write skip the device
        /// and return false.
        /// </summary>
        public Int16 InputReportByteLength => capabilities.InputReportByteLength;

        public Int16 OutputReportByteLength => capabilities.OutputReportByteLength;

        public byte[] InputReportBuffer
        {
            get { return inputReportBuffer; }
            private set { inputReportBuffer = value; }
        }

        #endregion

        /// <summary>
        /// Invalid arguments throw before any handle is opened, but a path that cannot be opened
        /// makes the constructor return with Connected false instead of throwing. For example, a
        /// device reporting product 0x452 with 0x452 in pids passes the id check, gets 512 input
        /// buffers, and is connected only if both transfer handles open.
        /// </summary>
        public Hid(string devicePathName, ushort vid, IEnumerable<ushort> pids, CommunicationProtocolMode protocolMode)
        {
            communicationProtocolMode = protocolMode;
            Validate(devicePathName, vid, pids);

            this.devicePathName = devicePathName;
            // Access 0 opens the device for queries without claiming read or write access, and the
            // share flags let the two transfer handles opened later coexist with it.
            hidHandle = FileIO.CreateFile(devicePathName, 0, FileIO.FileShareRead | FileIO.FileShareWrite, IntPtr.Zero, FileIO.OpenExisting, 0, 0);

            if (hidHandle.IsInvalid)
            {
                return;
            }

            // HIDD_ATTRIBUTES must carry its own size before HidD_GetAttributes fills it.
            deviceAttributes.Size = Marshal.SizeOf(deviceAttributes);

            if (HidD_GetAttributes(hidHandle, ref deviceAttributes) && VendorId == vid && PidsContainsProductId(pids, ProductId))
            {
                // The result is ignored; on the old system version checked by IsWindows98Gold this
                // call is skipped and returns false.
                SetNumberOfInputBuffers(hidHandle, 512);
                Connected = CreateReadAndWriteHandles();
            }
            else
            {
                // A device with another vendor or product id, or whose attributes cannot be read,
                // is released here and left with Connected false.
                hidHandle.Close();
            }
        }

        /// <summary>
        /// Linear scan of the allowed ids; an empty list matches nothing, so every device is
        /// rejected.
        /// </summary>
        private bool PidsContainsProductId(IEnumerable<ushort> pids, ushort ProductId)
        {
            foreach (var pid in pids)
            {
                if(pid == ProductId)
                {
                    return true;
                }
            }
            return false;
        }

        private static void Validate(string devicePathName, ushort vid, IEnumerable<ushort> pids)
        {
            if (string.IsNullOrEmpty(devicePathName))
            {
                throw new ArgumentNullException(nameof(devicePathName));
            }

            // vid is unsigned, so this rejects only 0.
            if (vid <= 0)
            {
                throw new ArgumentNullException(nameof(vid));
            }

            if (pids == null)
            {
                throw new ArgumentNullException(nameof(pids));
            }
        }

        /// <summary>
        /// Capabilities are read first because Read and Write size their buffers from the report
        /// lengths. Both handles use FileFlagOverlapped, which TransferOverlapped needs for its
        /// timed wait.
        /// </summary>
        private bool CreateReadAndWriteHandles()
        {
            GetDeviceCapabilities(hidHandle);

            readHandle =
                FileIO.CreateFile(devicePathName, FileIO.GenericRead, FileIO.FileShareRead | FileIO.FileShareWrite,
                    IntPtr.Zero, FileIO.OpenExisting, FileIO.FileFlagOverlapped, 0);

            writeHandle = FileIO.CreateFile(
                devicePathName, FileIO.GenericWrite, FileIO.FileShareRead | FileIO.FileShareWrite, IntPtr.Zero,
                FileIO.OpenExisting, FileIO.FileFlagOverlapped, 0);

            // If either open fails, both go through CloseSafeHandle, which skips the invalid one,
            // and the device counts as not connected.
            if (readHandle.IsInvalid || writeHandle.IsInvalid)
            {
                CloseSafeHandle(readHandle);
                CloseSafeHandle(writeHandle);

                return false;
            }
            // Drops input reports the driver queued before the read handle was ready; the result
            // is ignored.
            FlushQueue(readHandle);

            return true;
        }

        /// <summary>
        /// Null or invalid handles are skipped, so this also works after the constructor returned
        /// early.
        /// </summary>
        public void Disconnect()
        {
            Connected = false;
            CloseSafeHandle(hidHandle);
            CloseSafeHandle(readHandle);
            CloseSafeHandle(writeHandle);
        }

        /// <summary>
        /// A new buffer of exactly InputReportByteLength bytes is allocated on every call, and the
        /// timeout replaces the transfer's 500 ms default. Returns true only when a transfer
        /// finished within that time; a timeout returns false but keeps the handles open.
        /// </summary>
        public bool Read(int timeout)
        {
            var success = false;

            if (InputReportByteLength > 0)
            {
                InputReportBuffer = new byte[InputReportByteLength];
                var ir = new InputReportViaInterruptTransfer { TimeoutMs = timeout };
                // deviceDetected and inputReportBuffer go by ref so the transfer can fill this
                // buffer and mark the device lost.
                ir.Read(hidHandle, readHandle, writeHandle, ref deviceDetected, ref inputReportBuffer, ref success);
            }

            return success;
        }

        public bool Write(byte[] data)
        {
            // writeHandle is null when the constructor stopped before opening it, and
            // deviceDetected is false after a failed read; both cases return false without
            // touching the device.
            if(!deviceDetected || writeHandle == null)
            {
                return false;
            }

            var success = false;

            if (!readHandle.IsInvalid && !writeHandle.IsInvalid && OutputReportByteLength > 0)
            {
                // Every write sends a whole report of OutputReportByteLength bytes, zero-filled
                // after the header and data.
                var reportBuffer = new byte[OutputReportByteLength];

                switch (communicationProtocolMode)
                {
                    case CommunicationProtocolMode.Standard:
                        reportBuffer[0] = 0;
                        break;
                    case CommunicationProtocolMode.Pdm2:
                    case CommunicationProtocolMode.RadioModule:
                        reportBuffer[0] = 0x3F;
                        break;
                    default:
                        throw new NotImplementedException("CommunicationProtocolMode handling missing for " + Enum.GetName(typeof(CommunicationProtocolMode), communicationProtocolMode) + " in Hid.cs");
                }

                // Example with a 64-byte report and 5 data bytes: Standard gives 0, d0..d4 then
                // zeros; Pdm2 gives 0x3F, 5, d0..d4; RadioModule gives 0x3F, 0x3E, d0..d4. Data
                // that does not fit after the header makes CopyTo throw, and null data sends just
                // the header and zeros.
                if (data != null)
                {
                    switch (communicationProtocolMode)
                    {
                        case CommunicationProtocolMode.Standard:
                            data.CopyTo(reportBuffer, 1);
                            break;
                        case CommunicationProtocolMode.Pdm2:
                            // The length prefix is one byte, so only the low 8 bits of data.Length
                            // are kept.
                            reportBuffer[1] = (byte)data.Length;
                            data.CopyTo(reportBuffer, 2);
                            break;
                        case CommunicationProtocolMode.RadioModule:
                            reportBuffer[1] = 0x3E;
                            data.CopyTo(reportBuffer, 2);
                            break;
                        default:
                            throw new NotImplementedException("CommunicationProtocolMode handling missing for " + Enum.GetName(typeof(CommunicationProtocolMode), communicationProtocolMode) + " in Hid.cs");
                    }

                }

                // True only when the whole report was written within the transfer's 2000 ms limit.
                var r = new OutputReportViaInterruptTransfer();
                success = r.Write(reportBuffer, writeHandle);
            }

            return success;
        }

        internal bool FlushQueue(SafeFileHandle hidHandle)
        {
            try
            {
                var success = HidD_FlushQueue(hidHandle);
                return success;
            }
            catch (Exception exception)
            {
                DisplayException(ModuleName, exception);
                throw;
            }
        }

        /// <summary>
        /// Fills capabilities from the device's preparsed data, which is freed in finally whether
        /// or not a call throws.
        /// </summary>
        internal void GetDeviceCapabilities(SafeFileHandle hidHandle)
        {
            var preparsedData = new IntPtr();

            try
            {
                HidD_GetPreparsedData(hidHandle, ref preparsedData);
                var result = HidP_GetCaps(preparsedData, ref capabilities);

                if (result != 0)
                {
                    // One 72-byte record per input value capability; for example 3 capabilities
                    // give a 216-byte buffer, while vCapsLength holds the record count, not the
                    // byte count.
                    var valueCaps = new Byte[capabilities.NumberInputValueCaps * HidpValueCapsLength];
                    Int32 vCapsLength = capabilities.NumberInputValueCaps;
                    HidP_GetValueCaps(HidPInput, valueCaps, ref vCapsLength, preparsedData);
                }
            }
            catch (Exception exception)
            {
                DisplayException(ModuleName, exception);
                throw;
            }
            finally
            {
                // Freed only when HidD_GetPreparsedData set a pointer.
                if (preparsedData != IntPtr.Zero)
                {
                    HidD_FreePreparsedData(preparsedData);
                }
            }
        }

        /// <summary>
        /// On the old system version the count is reported as 2 without asking the driver.
        /// </summary>
        internal bool GetNumberOfInputBuffers(SafeFileHandle hidDeviceObject, ref Int32 numberOfInputBuffers)
        {
            try
            {
                bool success;
                if (!IsWindows98Gold())
                {
                    success = HidD_GetNumInputBuffers(hidDeviceObject, ref numberOfInputBuffers);
                }
                else
                {
                    numberOfInputBuffers = 2;
                    success = true;
                }
                return success;
            }
            catch (Exception exception)
            {
                DisplayException(ModuleName, exception);
                throw;
            }
        }

        internal bool SetNumberOfInputBuffers(SafeFileHandle hidDeviceObject, int numberBuffers)
        {
            try
            {
                var success = IsWindows98Gold() ? false : HidD_SetNumInputBuffers(hidDeviceObject, numberBuffers);
                return success;
            }
            catch (Exception exception)
            {
                DisplayException(ModuleName, exception);
                throw;
            }
        }

        /// <summary>
        /// Compares Environment.OSVersion.Version with 4.10.2183, and only a lower version counts,
        /// so every later Windows version returns false.
        /// </summary>
        private bool IsWindows98Gold()
        {
            try
            {
                var os = Environment.OSVersion;
                var windows98GoldOsVersion = new Version(4, 10, 2183);

                var isWindows98Gold = os.Version < windows98GoldOsVersion;
                return isWindows98Gold;
            }
            catch (Exception exception)
            {
                DisplayException(ModuleName, exception);
                throw;
            }
        }

        /// <summary>
        /// Empty body, so each catch block that calls it simply rethrows the exception unchanged.
        /// </summary>
        private static void DisplayException(string moduleName, Exception exception)
        {
        }

        /// <summary>
        /// One overlapped ReadFile or WriteFile of the whole buffer, waiting up to timeoutMs.
        /// Returns WaitObject0 when done, WaitTimeout when it was cancelled for taking too long,
        /// -1 when it failed. The transfer or its cancellation has ended before the unmanaged
        /// buffers are freed.
        /// </summary>
        private static int TransferOverlapped(SafeFileHandle handle, byte[] buffer, bool read, int timeoutMs)
        {
            // Manual-reset event, initially unsignalled, that the driver sets when the overlapped
            // transfer ends.
            var eventObject = FileIO.CreateEvent(IntPtr.Zero, true, false, null);
            // The OVERLAPPED record and the data buffer live in unmanaged memory so they cannot
            // move while the driver still uses them.
            var overlapped = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeOverlapped)));
            var nonManagedBuffer = Marshal.AllocHGlobal(buffer.Length);

            try
            {
                Marshal.StructureToPtr(new NativeOverlapped { EventHandle = eventObject }, overlapped, false);
                if (!read)
                {
                    Marshal.Copy(buffer, 0, nonManagedBuffer, buffer.Length);
                }

                var transferred = 0;
                var started = read
                    ? FileIO.ReadFile(handle, nonManagedBuffer, buffer.Length, ref transferred, overlapped)
                    : FileIO.WriteFile(handle, nonManagedBuffer, buffer.Length, ref transferred, overlapped);

                // A false start with ErrorIoPending is the normal queued case; any other error
                // returns -1 without waiting, while a start that completes at once still passes
                // through the wait.
                if (!started && Marshal.GetLastWin32Error() != FileIO.ErrorIoPending)
                {
                    return -1;
                }

                // On timeout or a wait failure the pending transfer is cancelled.
                var result = FileIO.WaitForSingleObject(eventObject, timeoutMs);
                if (result != FileIO.WaitObject0)
                {
                    FileIO.CancelIo(handle);
                }

                // Waiting for the result blocks until the transfer or its cancellation has
                // finished, so the buffers are not freed under a running transfer; a transfer that
                // completed just after the timeout still counts as done.
                if (FileIO.GetOverlappedResult(handle, overlapped, ref transferred, true))
                {
                    if (read)
                    {
                        // Copies only the bytes received, at most the buffer length.
                        Marshal.Copy(nonManagedBuffer, buffer, 0, Math.Min(transferred, buffer.Length));
                    }
                    return FileIO.WaitObject0;
                }

                // A cancelled timeout reports WaitTimeout; every other failure reports -1.
                return result == FileIO.WaitTimeout ? FileIO.WaitTimeout : -1;
            }
            finally
            {
                Marshal.FreeHGlobal(nonManagedBuffer);
                Marshal.FreeHGlobal(overlapped);
                FileIO.CloseHandle(eventObject);
            }
        }

        private static void CloseSafeHandle(SafeHandle handle)
        {
            if (handle != null && !handle.IsInvalid)
            {
                handle.Close();
            }
        }

        #region Security attributes conversion

        [StructLayout(LayoutKind.Sequential)]
        internal struct HiddAttributes
        {
            internal int Size;
            internal UInt16 VendorID;
            internal UInt16 ProductID;
            internal UInt16 VersionNumber;
        }

        /// <summary>
        /// Field order and the 17 reserved shorts must match the native HIDP_CAPS layout, since
        /// HidP_GetCaps writes straight into it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct HidpCaps
        {
            internal Int16 Usage;
            internal Int16 UsagePage;
            internal Int16 InputReportByteLength;
            internal Int16 OutputReportByteLength;
            internal Int16 FeatureReportByteLength;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            internal Int16[] Reserved;

            internal Int16 NumberLinkCollectionNodes;
            internal Int16 NumberInputButtonCaps;
            internal Int16 NumberInputValueCaps;
            internal Int16 NumberInputDataIndices;
            internal Int16 NumberOutputButtonCaps;
            internal Int16 NumberOutputValueCaps;
            internal Int16 NumberOutputDataIndices;
            internal Int16 NumberFeatureButtonCaps;
            internal Int16 NumberFeatureValueCaps;
            internal Int16 NumberFeatureDataIndices;
        }

        #endregion

        #region Reports

        internal abstract class ReportIn
        {
            internal abstract void Read(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle, ref bool myDeviceDetected, ref byte[] readBuffer, ref bool success);
        }

        /// <summary>
        /// Reads a feature report through hidHandle into the whole buffer; the other handles and
        /// myDeviceDetected are not touched.
        /// </summary>
        internal class InFeatureReport : ReportIn
        {
            internal override void Read(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle, ref bool myDeviceDetected, ref byte[] inFeatureReportBuffer, ref bool success)
            {
                try
                {
                    success = HidD_GetFeature(hidHandle, inFeatureReportBuffer, inFeatureReportBuffer.Length);
                }
                catch (Exception exception)
                {
                    DisplayException(ModuleName, exception);
                    throw;
                }
            }
        }

        internal class InputReportViaControlTransfer : ReportIn
        {
            internal override void Read(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle, ref bool myDeviceDetected, ref byte[] inputReportBuffer, ref bool success)
            {
                try
                {
                    success = HidD_GetInputReport(hidHandle, inputReportBuffer, inputReportBuffer.Length);
                }
                catch (Exception exception)
                {
                    DisplayException(ModuleName, exception);
                    throw;
                }
            }
        }

        internal class InputReportViaInterruptTransfer : ReportIn // Read
        {
            /// <summary>
            /// Default 500 ms; Hid.Read overwrites it with its own timeout.
            /// </summary>
            public int TimeoutMs = 500;

            /// <summary>
            /// A timeout only means the device sent nothing: success is false and the handles stay
            /// open. Any other failure closes the handles and clears myDeviceDetected.
            /// </summary>
            internal override void Read(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle, ref bool myDeviceDetected, ref byte[] inputReportBuffer, ref bool success)
            {
                try
                {
                    var result = TransferOverlapped(readHandle, inputReportBuffer, true, TimeoutMs);
                    success = result == FileIO.WaitObject0;

                    // Only a real failure, not a timeout, drops the device; Hid has no reopen
                    // method, so afterwards a new Hid is needed.
                    if (result != FileIO.WaitObject0 && result != FileIO.WaitTimeout)
                    {
                        CancelTransfer(hidHandle, readHandle, writeHandle, IntPtr.Zero);
                        myDeviceDetected = false;
                    }
                }
                catch (Exception exception)
                {
                    DisplayException(ModuleName, exception);
                    throw;
                }
            }

            /// <summary>
            /// Cancels pending I/O on the read handle before closing hidHandle, readHandle and
            /// writeHandle, skipping any already invalid.
            /// </summary>
            internal void CancelTransfer(SafeFileHandle hidHandle, SafeFileHandle readHandle, SafeFileHandle writeHandle, IntPtr eventObject)
            {
                try
                {
                    FileIO.CancelIo(readHandle);

                    if (!hidHandle.IsInvalid)
                    {
                        hidHandle.Close();
                    }

                    if (!readHandle.IsInvalid)
                    {
                        readHandle.Close();
                    }

                    if (!writeHandle.IsInvalid)
                    {
                        writeHandle.Close();
                    }
                }
                catch (Exception exception)
                {
                    DisplayException(ModuleName, exception);
                    throw;
                }
            }
        }

        internal abstract class ReportOut
        {
            internal abstract bool Write(byte[] reportBuffer, SafeFileHandle deviceHandle);
        }

        /// <summary>
        /// Sends the buffer, first byte included, as a feature report through the handle given.
        /// </summary>
        internal class OutFeatureReport : ReportOut
        {
            internal override bool Write(byte[] outFeatureReportBuffer, SafeFileHandle hidHandle)
            {
                try
                {
                    var success = HidD_SetFeature(
                        hidHandle, outFeatureReportBuffer, outFeatureReportBuffer.Length);
                    return success;
                }
                catch (Exception exception)
                {
                    DisplayException(ModuleName, exception);
                    throw;
                }
            }
        }

        internal class OutputReportViaControlTransfer : ReportOut
        {
            // Use the control channel to send the report.

            internal override bool Write(byte[] outputReportBuffer, SafeFileHandle hidHandle)
            {
                try
                {
                    var success = HidD_SetOutputReport(hidHandle, outputReportBuffer, outputReportBuffer.Length);
                    return success;
                }
                catch (Exception exception)
                {
                    DisplayException(ModuleName, exception);
                    throw;
                }
            }
        }

        /// <summary>
        /// Fixed 2000 ms limit, unlike reads, whose limit the caller chooses.
        /// </summary>
        internal class OutputReportViaInterruptTransfer : ReportOut //Write
        {
            private const int TimeoutMs = 2000;

            internal override bool Write(byte[] outputReportBuffer, SafeFileHandle writeHandle)
            {
                try
                {
                    return TransferOverlapped(writeHandle, outputReportBuffer, false, TimeoutMs) == FileIO.WaitObject0;
                }
                catch (Exception exception)
                {
                    DisplayException(ModuleName, exception);
                    throw;
                }
            }
        }
        #endregion
    }
}
