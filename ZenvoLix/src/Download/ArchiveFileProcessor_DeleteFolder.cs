using System.IO;
using System.IO.Compression;
using Microsoft.Extensions.DependencyInjection;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.ProjectData;

namespace ZenvoLix.Transfer.Download
{
    /// <summary>
    /// Responsible for performing special instructions to delete project folders. and the project files within, all signified by special data files.
    /// </summary>
    internal class ArchiveFileProcessor_DeleteFolder : IArchiveFileProcessor
    {
        IArchiveFileExtractor archiveFileExtractor;
        IProjectFolderDeleter projectFolderDeleter;
        IProjectFileDeleter projectFileDeleter;

        /// <param name="_archiveFileExtractor">Responsible for extracting files within a zip file archive.</param>
        /// <param name="_projectFolderDeleteHierarchy">Perform deleting of a project's folder in the database.</param>
        /// <param name="_projectFileDeleteHierarchy">Perform deleting of a project's file in the database.</param>
        public ArchiveFileProcessor_DeleteFolder(
            IArchiveFileExtractor _archiveFileExtractor,
            IProjectFolderDeleter _projectFolderDeleteHierarchy,
            [FromKeyedServices("hierarchy")] IProjectFileDeleter _projectFileDeleteHierarchy
        )
        {
            archiveFileExtractor = _archiveFileExtractor;
            projectFolderDeleter = _projectFolderDeleteHierarchy;
            projectFileDeleter = _projectFileDeleteHierarchy;
        }

        /// <summary>
        /// Delete project folders, and the project's files with that folder path, within the local device.
        /// NOTE: The 'entry' shall be the ".zpdeletefolders" file within the zip archive.
        /// </summary>
        /// <param name="transferData">The <see cref="TransferDataModel"/> object that hold data related to the program's current project transfer.</param>
        /// <param name="entry">The <see cref="ZipArchiveEntry"/> object that represents the ".zpdeletefolders" file within the zip archive.</param>
        public void Process(TransferDataModel transferData, ZipArchiveEntry entry)
        {
            try
            {
                string outputPath = Path.Combine(
                    Path.Combine(transferData.Settings.TempFolderPath, transferData.TransferToken),
                    entry.Name
                );

                archiveFileExtractor.Extract(entry, outputPath);

                string[] folderPaths = File.ReadAllLines(outputPath);

                foreach (string thisFolderPath in folderPaths)
                {
                    string localFolderPath = thisFolderPath.Replace('\\', Path.DirectorySeparatorChar);

                    string deleteFolderPath = Path.Combine(transferData.ProjectFolder, localFolderPath);

                    if (!IsInsideFolder(transferData.ProjectFolder, deleteFolderPath))
                    {
                        continue;
                    }

                    // Folders missing on disk are skipped, along with their database rows.
                    if (Directory.Exists(deleteFolderPath))
                    {
                        string deleteFolderName;
                        int pos1 = localFolderPath.LastIndexOf(Path.DirectorySeparatorChar);
                        if (pos1 == -1)
                        {
                            deleteFolderName = localFolderPath;
                        }
                        else
                        {
                            deleteFolderName = localFolderPath[(pos1 + 1)..];
                        }

                        // Splits "A\B" into the parent path "A" and the name "B". This is the same
                        // form ProjectFolderDeleter expects.
                        string deleteFolderPathOnly = "";
                        if (pos1 != -1)
                        {
                            deleteFolderPathOnly = localFolderPath[..pos1];
                        }


                        // The folder rows and the file rows under the folder are marked deleted
                        // before the recursive disk delete. If that order fails partway, disk and
                        // database stay consistent only up to the point of the exception.
                        projectFolderDeleter.Delete(transferData, deleteFolderPathOnly, deleteFolderName);

                        projectFileDeleter.Delete(transferData, deleteFolderPathOnly, deleteFolderName);

                        Directory.Delete(deleteFolderPath, true);
                    }
                }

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

            return fullPath.StartsWith(fullBase, StringComparison.Ordinal) && fullPath.Length > fullBase.Length;
        }
    }
}
