using Seldanor.View.Domain.Session;

namespace Seldanor.View.Domain.FileIO
{
    /// <summary>
    /// Parsed content is put into the given controller's session.
    /// </summary>
    public interface ISessionImporter
    {
        // imports the given file as KMM session. The file gets parsed into readable parts which belongs within the session
        void ImportSession(string filename, ISessionController sessionController);
    }
}
