/*
 * Declares CSV export of a session to a named file, with a bool result and LastException.
 */
using Seldanor.View.Domain.Session;
using System;

namespace Seldanor.View.Domain.FileIO
{
    public interface ICsvSessionExporter
    {
        Exception LastException { get; }
        bool ExportCsv(string filename, ISessionController sessionController);
    }
}
