using Seldanor.View.Domain.Session;
using System;

namespace Seldanor.View.Domain.FileIO
{
    /// <summary>
    /// fileVersion picks the format written; with async set the work runs in the background and the
    /// outcome arrives through the thread handler events.
    /// </summary>
    public interface ISessionExporter
    {
        // exports the given file as kmm session. If successful, The file path to the file is stored. 
        // If fails, false is returned and an exeption is added to the lasst exception property
        bool ExportSession(string filename, ISessionController sessionController, int fileVersion, bool async = true);

        // Returns the last thrown exception. After a new task this will be deleted

        Exception LastException { get; }

    }
}
