/*
 * Saves a session to an X2View file through SessionWriter, either on the calling thread or as work
 * handed to the ThreadHandler base. After a successful save, the session controller is marked
 * clean and given the new file name. In synchronous mode a failure is logged and reported as
 * false; in asynchronous mode it is stored in LastException and thrown from inside the work.
 */
using System;
using System.IO;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.Language;

namespace Seldanor.View.Domain.FileIO
{
    internal sealed class X2SessionExporter : ThreadHandler, ISessionExporter
    {
        private readonly int fileVersion;
        public Exception LastException { get; private set; }

        internal X2SessionExporter(int fileVersion)
        {
            this.fileVersion = fileVersion;
        }

        /// <summary>
        /// The fileVersion parameter decides the version written. LastException is cleared at the
        /// start of each call.
        /// </summary>
        public bool ExportSession(string filename, ISessionController sessionController, int fileVersion, bool async = true)
        {
            LastException = null;
            if (!async)
            {
                try
                {
                    SessionWriter.WriteSession(filename, sessionController.Session, fileVersion);
                    sessionController.SessionDirty = false;
                    sessionController.FileName = filename;
                }
                catch (Exception e)
                {
                    RsVLogger.Log("Error in export of " + filename, e);
                    LastException = new IOException(Strings.X2SessionExporter_ExportSession_Saving_file_failed);
                    // The original exception goes only to the log; callers see a general
                    // IOException with a localized message.
                    return false;
                }
            }
            else
            {
                // True is returned once DoWork returns, so in this mode the result does not carry
                // the save's outcome; a failure is thrown from inside the work instead.
                this.DoWork(() =>
                {
                    try
                    {
                        SessionWriter.WriteSession(filename, sessionController.Session, fileVersion);
                        sessionController.SessionDirty = false;
                        sessionController.FileName = filename;
                    }
                    catch (Exception)
                    {
                        LastException = new IOException(Strings.X2SessionExporter_ExportSession_Saving_file_failed);
                        throw LastException;
                    }
                });
            }
            return true;
        }
    }
}
