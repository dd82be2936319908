/*
 * Writes a zip-based package to a stream the caller supplies and adds each file as a compressed
 * part. Dispose closes the package, which finishes the archive.
 */
namespace Seldanor.View.Domain.Utilities
{
    using System;
    using System.IO;
    using System.IO.Packaging;

    internal class ZipArchive : IDisposable
    {
        private readonly Package package;

        public ZipArchive(Stream outStream)
        {
            this.package = Package.Open(outStream, FileMode.Create, FileAccess.ReadWrite);
        }

        public void AddFile(Stream fileDataStream, string contentType, Uri fileUri)
        {
            PackagePart archivePart = this.package.CreatePart(fileUri, "text/xml", CompressionOption.Normal);

            fileDataStream.CopyTo(archivePart.GetStream());
        }

        public void AddFile(byte[] fileData, string contentType, string filePath)
        {
            // A relative path such as "data/a.xml" becomes the part URI "/data/a.xml". CreatePart
            // throws if that URI already exists in the package.
            Uri partUri = PackUriHelper.CreatePartUri(new Uri(filePath, UriKind.Relative));
            using (var memoryStream = new MemoryStream(fileData))
            {
                this.AddFile(memoryStream, contentType, partUri);
            }
        }

        public void Dispose()
        {
            this.package.Close();
        }
    }
}
