/*
 * Loads a session file as work run through the ThreadHandler base. While loading, the controller
 * is in bulk mode, the session is flagged as loading, and base-unit measurements are not listened
 * to. The file is read with SessionReader and started as the new session; its measurements are
 * then added with progress reporting, and the last one is selected. The finally block restores all
 * three flags whether loading succeeds or fails.
 */
using System;
using System.IO;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.Language;

namespace Seldanor.View.Domain.FileIO
{
    internal sealed class X2SessionImporter : ThreadHandler, ISessionImporter
    {
        private readonly int fileVersion;

        internal X2SessionImporter(int fileVersion)
        {
            this.fileVersion = fileVersion;
        }


        public void ImportSession(string filename, ISessionController sessionController)
        {
            // Bulk mode is switched on before the work is handed over and switched off only by the
            // finally block inside it.
            sessionController.BulkMode = true;
            this.DoWork(() =>
            {
                try
                {
                    sessionController.Session.IsLoading = true;
                    sessionController.IsListeningToBaseUnitMeasurements = false;
                    // FileShare.ReadWrite lets the file open even while another process has it
                    // open for writing.
                    using (var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // The file is read completely before StartNewSession, so a file that fails
                        // to read never replaces the current session.
                        Session.Session session = SessionReader.ReadSession(fs, fileVersion);
                        sessionController.StartNewSession(session, filename);
                        sessionController.AddSessionMeasurementsWithProgress(session, BackgroundWorker);
                        sessionController.SelectLastMeasurement();
                    }
                }
                catch (InvalidOperationException)
                {
                    // Only InvalidOperationException becomes InvalidDataException with a
                    // wrong-format message; errors from SessionReader such as XmlSyntaxException
                    // or NotSupportedException pass through unchanged.
                    sessionController.Session.IsLoading = false;
                    throw new InvalidDataException(Strings.X2SessionImporter_WrongFileFormat);
                }
                finally
                {
                    sessionController.IsListeningToBaseUnitMeasurements = true;
                    sessionController.BulkMode = false;
                    sessionController.Session.IsLoading = false;
                }
            });
        }
    }
}
