using System;
using System.IO;
using System.IO.Packaging;

namespace X2Sdk.Communication.Utils
{
    /// <summary>
    /// Zip archive manager.
    /// </summary>
    internal class ZipArchive : IDisposable
    {
        private readonly Package package;

        /// <summary>
        /// Initialises a new instance of the ZipArchive class.
        /// </summary>
        /// <param name="outStream">
        /// The output stream (should be an instance of the System.IO.MemoryStream class).
        /// </param>
        public ZipArchive(Stream outStream)
        {
            package = Package.Open(outStream, FileMode.Create, FileAccess.ReadWrite);
        }

        /// <summary>
        /// Adds a file to the zip archive.
        /// </summary>
        /// <param name="fileDataStream">The file data to add.</param>
        /// <param name="contentType">The file content type.</param>
        /// <param name="fileUri">The file URI.</param>
        public void AddFile(Stream fileDataStream, string contentType, Uri fileUri)
        {
            var part = package.CreatePart(fileUri, "text/xml", CompressionOption.Normal);
            fileDataStream.CopyTo(part.GetStream());
        }

        public void AddFile(byte[] fileData, string contentType, string filePath)
        {
            // Part URIs must be relative. CreatePartUri turns "a/b.xml" into "/a/b.xml", and an
            // absolute filePath throws.
            var uri = PackUriHelper.CreatePartUri(new Uri(filePath, UriKind.Relative));
            using (var ms = new MemoryStream(fileData))
            {
                AddFile(ms, contentType, uri);
            }
        }

        /// <summary>
        /// The zip content in the output stream is complete only after Close has written it.
        /// </summary>
        public void Dispose()
        {
            package.Close();
        }
    }
}
