namespace Seldanor.View.Domain.Utilities
{
    /// <summary>
    /// Paths derived from the application's assembly information.
    /// </summary>
    public static class AssemblyInfoRetriever
    {
        /// <summary>
        /// The per-user folder of the application, the same one the domain keeps its files in.
        /// </summary>
        public static string GetUserStoragePath()
        {
            return FileIO.FileIO.GetUserStoragePath();
        }
    }
}
