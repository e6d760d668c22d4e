using System.IO;
using System.IO.Compression;
using Microsoft.Extensions.DependencyInjection;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.ProjectData;

namespace ZenvoLix.Transfer.Download
{
    /// <summary>
    /// Responsible for performing special instructions to delete project files, signified by special data files.
    /// </summary>
    internal class ArchiveFileProcessor_DeleteFile : IArchiveFileProcessor
    {
        IArchiveFileExtractor archiveFileExtractor;
        IProjectFileDeleter projectFileDeleter;

        /// <param name="_archiveFileExtractor">Responsible for extracting files within a zip file archive.</param>
        /// <param name="_projectFileDelete">Perform deleting of a project's file in the database.</param>
        public ArchiveFileProcessor_DeleteFile(
            IArchiveFileExtractor _archiveFileExtractor,
            [FromKeyedServices("single")] IProjectFileDeleter _projectFileDelete
        )
        {
            archiveFileExtractor = _archiveFileExtractor;
            projectFileDeleter = _projectFileDelete;
        }

        /// <summary>
        /// Process a zip file to perform special instructions to delete project files, signified by special data files and not a standard project file.
        /// NOTE: The 'entry' shall be the ".zpdeletefiles" file within the zip archive.
        /// </summary>
        /// <param name="transferData">The <see cref="TransferDataModel"/> object that hold data related to the program's current project transfer.</param>
        /// <param name="entry">The <see cref="ZipArchiveEntry"/> object that represents the ".zpdeletefiles" file within the zip archive.</param>
        public void Process(TransferDataModel transferData, ZipArchiveEntry entry)
        {
            try
            {
                // The instruction file is extracted into the temp folder, under a subfolder named
                // after the transfer token, rather than into the project.
                string outputPath = Path.Combine(
                    Path.Combine(transferData.Settings.TempFolderPath, transferData.TransferToken),
                    entry.Name
                );

                archiveFileExtractor.Extract(entry, outputPath);

                string[] filePaths = File.ReadAllLines(outputPath);

                foreach (string thisFilePath in filePaths)
                {
                    // Paths in the list use '\', which is converted to the local separator before
                    // combining.
                    string localFilePath = thisFilePath.Replace('\\', Path.DirectorySeparatorChar);

                    string deleteFilePath = Path.Combine(transferData.ProjectFolder, localFilePath);

                    // Lines that resolve outside the project folder, for example "..\x", are
                    // skipped silently rather than raised.
                    if (!IsInsideFolder(transferData.ProjectFolder, deleteFilePath))
                    {
                        continue;
                    }

                    // Files already missing on disk are not recorded as deleted in the database
                    // either.
                    if (File.Exists(deleteFilePath))
                    {
                        string deleteFileName;
                        // Splits "A\B\c.txt" into the folder path "A/B" and the name "c.txt". A
                        // line with no separator gives an empty folder path.
                        int pos1 = localFilePath.LastIndexOf(Path.DirectorySeparatorChar);
                        if (pos1 == -1)
                        {
                            deleteFileName = localFilePath;
                        }
                        else
                        {
                            deleteFileName = localFilePath[(pos1 + 1)..];
                        }

                        string deleteFilePathOnly = "";
                        if (pos1 != -1)
                        {
                            deleteFilePathOnly = localFilePath[..pos1];
                        }

                        // The database row is marked first and the disk file removed afterwards.
                        // If the database call throws, the file stays on disk.
                        projectFileDeleter.Delete(transferData, deleteFilePathOnly, deleteFileName);

                        File.Delete(deleteFilePath);
                    }
                }

                // Only reached when every line succeeded. If an exception is thrown, the temp
                // instruction file is left behind.
                File.Delete(outputPath);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Check whether a path resolves to a location within a base folder.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!Path.EndsInDirectorySeparator(fullBase))
            {
                fullBase += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(path);

            // The full paths are compared, so "..", "." and rooted segments are resolved before
            // the prefix check. The trailing separator stops "Proj2" from matching "Proj". The
            // length test rejects the project folder itself, so an empty line is skipped.
            return fullPath.StartsWith(fullBase, StringComparison.Ordinal) && fullPath.Length > fullBase.Length;
        }
    }
}
