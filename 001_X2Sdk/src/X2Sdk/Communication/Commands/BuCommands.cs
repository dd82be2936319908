/*
 * Exposes the device commands as blocking methods over the inherited command plumbing. Most send a
 * synced command with a timeout, while WriteNext goes out asynchronously. Whole-file transfers are
 * delegated to a FileWriter, sized from the link device's output packet size, and to a FileReader,
 * which waits on events from the BuEventHandler. Failures of either are rethrown as IOException
 * naming the file, and the writer's progress events are re-raised with this object as sender.
 */
using System;
using System.IO;
using System.Linq;
using HidLib;
using PelnorenLib.General;
using PelnorenLib.Hid;
using X2Sdk.Communication.Files;

namespace X2Sdk.Communication.Commands
{
    class BuCommands : PelnorenCommands
    {
        /// <summary>
        /// ReadFile's command timeout in ms (30 s); the short commands use DefaultTimeout (2.5 s).
        /// </summary>
        internal const int LongTimeout = 30000;
        internal const int DefaultTimeout = 2500;

        private readonly FileWriter fileWriter;
        private readonly FileReader fileReader;
        /// <summary>
        /// FileWriter reads OutputPacketSize from the socket's link device right here, so the
        /// queue's socket must already hold a device; the progress subscription lasts as long as
        /// this object.
        /// </summary>
        public BuCommands(CommandQueue commandQueue, BuEventHandler buEventHandler)
            : base(commandQueue, typeof(BuErrorCodes))
        {
            fileWriter = new FileWriter(commandQueue.MessageSocket.LinkDevice, this);
            fileReader = new FileReader(buEventHandler, this);
            fileWriter.WriteFileProgress += FileWriterWriteFileProgress;
        }

        /// <summary>
        /// Only starts the transfer: the data arrives later as start, data and end-of-file events
        /// that FileReader collects. A null timeout means LongTimeout.
        /// </summary>
        public void ReadFile(ReadFileParameters readFileParameters, long? timeout = null)
        {
            SendSyncedCommand((ushort)BuCommandIds.ReadFile, readFileParameters, (int)(timeout ?? LongTimeout));
        }

        public void OpenWrite(OpenWriteParameters openWriteParameters, int openFileTimeout = DefaultTimeout)
        {
            SendSyncedCommand((ushort)BuCommandIds.OpenWrite, openWriteParameters, openFileTimeout);
        }

        public void WriteNext(WriteNextParameters writeNextParameters)
        {
            SendAsyncCommand((ushort)BuCommandIds.WriteNext, writeNextParameters);
        }

        /// <summary>
        /// Closing waits up to 180000 ms (3 min) by default, far longer than the other commands.
        /// </summary>
        public void CloseFile(CloseFileParameters closeFileParameters, int closeFileTimeout = 180000)
        {
            SendSyncedCommand((ushort)BuCommandIds.CloseFile, closeFileParameters, closeFileTimeout);
        }

        public void SetAck(SetAckParameters setAckParameters)
        {
            SendSyncedCommand((ushort)BuCommandIds.SetAck, setAckParameters, DefaultTimeout);
        }

        public void SetAccessMode(SetAccessModeParameters setAccessModeParameters)
        {
            SendSyncedCommand((ushort)BuCommandIds.SetAccessMode, setAccessModeParameters, DefaultTimeout);
        }

        /// <summary>
        /// Reads the response payload into a new VersionParameters.
        /// </summary>
        public VersionParameters GetVersion(int timeout)
        {
            return this.GetParameters<VersionParameters>((ushort)BuCommandIds.GetVersion, timeout: timeout);
        }

        public void HostReady(int retries)
        {
            // Waits for a DeviceReady reply instead of a plain ack, passing the caller's retry
            // count through.
            SendSyncedCommand((ushort)BuCommandIds.HostReady, (ushort)BuCommandIds.DeviceReady, DefaultTimeout, retries);
        }

        public void ProbeMode(ProbeModeParameters parameters)
        {
            SendSyncedCommand((ushort)BuCommandIds.ProbeMode, parameters, DefaultTimeout);
        }

        public void MuteAsyncFiles(MuteAsyncFilesParameters parameters)
        {
            SendSyncedCommand((ushort)BuCommandIds.MuteAsyncFiles, parameters, DefaultTimeout);
        }

        public void Ping()
        {
            // Liveness check: expects Pong within 1000 ms, with a retry count of 3.
            SendSyncedCommand((ushort)BuCommandIds.Ping, (ushort)BuCommandIds.Pong, 1000, 3);
        }

        /// <summary>
        /// Any failure, including FileWriter's last attempt, surfaces as an IOException naming the
        /// file, with the cause as inner exception.
        /// </summary>
        public void WriteFile(string fileName, byte[] fileData, Action<ProgressEventArgs> progressCallback = null, object userState = null, long? messageTimeouts = null)
        {
            try
            {
                fileWriter.WriteFile(fileName, fileData, progressCallback, userState, messageTimeouts);
            }
            catch (Exception e)
            {
                throw new IOException("Failed writing file \"" + fileName + "\".", e);
            }
        }

        /// <summary>
        /// Round trip: the whole file is read back and compared element by element, and a mismatch
        /// throws IOException.
        /// </summary>
        public void WriteFileAndVerify(string fileName, byte[] fileData, Action<ProgressEventArgs> progressCallback, object userState)
        {
            this.WriteFile(fileName, fileData, progressCallback, userState);
            var fileReadFromDevice = this.ReadFile(fileName, progressCallback, userState);

            if (!fileData.SequenceEqual(fileReadFromDevice))
            {
                throw new IOException("Verification of file write failed.");
            }
        }

        public event EventHandler<FileProgressEventArgs> WriteFileProgress;

        private void FileWriterWriteFileProgress(object sender, FileProgressEventArgs e)
        {
            WriteFileProgress?.Invoke(this, e);
        }

        /// <summary>
        /// A file the device reports as missing comes back from FileReader as an empty array, not
        /// an exception.
        /// </summary>
        public byte[] ReadFile(string fileName, Action<ProgressEventArgs> progressCallback = null, object userState = null, long? timeout = null)
        {
            try
            {
                return fileReader.ReadFile(fileName, timeout);
            }
            catch (Exception e)
            {
                throw new IOException("Failed reading file \"" + fileName + "\".", e);
            }
        }
    }
}
