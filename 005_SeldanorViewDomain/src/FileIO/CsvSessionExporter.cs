/*
 * Exports a session's measurements to a CSV file through CsvWriter.WriteSession, turning any
 * failure into a false result, a logged original exception and a localized IOException kept in
 * LastException.
 */
using System;
using System.IO;
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using Seldanor.View.Language;

namespace Seldanor.View.Domain.FileIO
{
    /// <summary>
    /// This utility class exports Measurements related data to a CSV file.
    /// </summary>
    sealed class CsvSessionExporter : ThreadHandler, ICsvSessionExporter
    {
        public Exception LastException { get; private set; }


        public bool ExportCsv(string filename, ISessionController sessionController)
        {
            // Cleared first so that after a successful call no earlier error remains visible.
            LastException = null;

            try
            {
                CsvWriter.WriteSession(filename, sessionController.Session);
            }
            catch (Exception ex)
            {
                RsVLogger.Log("Error in csv export of " + filename, ex);
                LastException = new IOException(Strings.CsvSessionExporter_CsvExport_Saving_file_failed);
                return false;
            }

            return true;
        }
    }
}
