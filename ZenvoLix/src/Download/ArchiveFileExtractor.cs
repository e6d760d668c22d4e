using System.IO;
using System.IO.Compression;

namespace ZenvoLix.Transfer.Download
{
    /// <summary>
    /// Responsible for extracting files within a zip file archive.
    /// </summary>
    internal class ArchiveFileExtractor : IArchiveFileExtractor
    {
        /// <summary>
        /// Extract a specified file within a zip file archive to an output location.
        /// NOTE: If the output file already exist, the file will be overwritten.
        /// </summary>
        /// <param name="entry">The <see cref="ZipArchiveEntry"/> object that represents the file within the archive.</param>
        /// <param name="outputPath">The output file location.</param>
        public void Extract(ZipArchiveEntry entry, string outputPath)
        {
            try
            {
                // ExtractToFile without the overwrite flag throws if the file exists, so any
                // existing file is deleted first.
                if (File.Exists(outputPath))
                {
                    File.Delete(outputPath);
                }

                entry.ExtractToFile(outputPath);

                // Clears attributes such as read-only that may come from the archive entry, so a
                // later sync can delete or overwrite the file.
                File.SetAttributes(outputPath, FileAttributes.Normal);
            }
            catch
            {
                throw;
            }
        }
    }
}
