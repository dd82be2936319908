using System.Collections.Generic;
using System.Globalization;
using System.Text;
using R1Sdk.Commands;
using R1Sdk.Exceptions;

namespace R1Sdk.Files
{
    /// <summary>
    /// Reads meter files by path. The meter's file commands take a 16-bit file id; file id 0 is
    /// the meter's file table, a text file with one "id path" line per file, for example
    /// "3 settings/user.json". The table is read once, on the first read of a path.
    /// </summary>
    internal class FileManager
    {
        private const ushort FileTableId = 0;

        /// <summary>
        /// Encoding of the meter's text files and of the fixed-length texts in its reports.
        /// </summary>
        public static Encoding TextEncoding { get; } = Encoding.UTF8;

        private readonly R1Commands r1Commands;
        private readonly object lockObject = new object();
        private Dictionary<string, ushort> fileIds;

        public FileManager(R1Commands r1Commands)
        {
            this.r1Commands = r1Commands;
        }

        public byte[] ReadFile(string path, uint arg1, uint arg2)
        {
            return r1Commands.ReadFile(GetFileId(path), arg1, arg2);
        }

        private ushort GetFileId(string path)
        {
            lock (lockObject)
            {
                if (fileIds == null)
                {
                    fileIds = ReadFileTable();
                }
            }

            if (!fileIds.TryGetValue(path, out var fileId))
            {
                throw new FileException($"The instrument has no file {path}.", FileError.NotFound);
            }

            return fileId;
        }

        private Dictionary<string, ushort> ReadFileTable()
        {
            var table = new Dictionary<string, ushort>();
            var text = TextEncoding.GetString(r1Commands.ReadFile(FileTableId));
            foreach (var line in text.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Trim().Split(new[] { ' ' }, 2);
                table[parts[1].Trim()] = ushort.Parse(parts[0], CultureInfo.InvariantCulture);
            }

            return table;
        }
    }
}
