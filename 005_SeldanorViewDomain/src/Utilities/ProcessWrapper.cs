using System.Diagnostics;

namespace Seldanor.View.Domain.Utilities
{
    /// <summary>
    /// Opens a file or starts a program the way the shell does, so a document opens in its
    /// associated program.
    /// </summary>
    public static class ProcessWrapper
    {
        public static void Start(string fileName)
        {
            Process.Start(fileName);
        }
    }
}
