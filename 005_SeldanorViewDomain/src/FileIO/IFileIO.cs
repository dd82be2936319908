/*
 * Combines session import and export, IThreadHandler's progress reporting, file lookup, stream
 * reading and CSV export in one interface.
 */
using Seldanor.View.Domain.Session;
using Seldanor.View.Domain.Utilities;
using System.IO;

namespace Seldanor.View.Domain.FileIO
{
    public interface IFileIO: IThreadHandler, ISessionImporter, ISessionExporter
    {
        bool FileExists(string filename);
        StreamReader GetStream(string filename);

        bool ExportCsvSession(string filename, ISessionController sessionController);
    }
}
