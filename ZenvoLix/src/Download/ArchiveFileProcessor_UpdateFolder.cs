using System.IO;
using System.IO.Compression;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.ProjectData;

namespace ZenvoLix.Transfer.Download
{
    /// <summary>
    /// Responsible for performing special instructions to update project folders, signified by special data files.
    /// </summary>
    internal class ArchiveFileProcessor_UpdateFolder : IArchiveFileProcessor
    {
        IArchiveFileExtractor archiveFileExtractor;
        IProjectFolderUpdater projectFolderUpdater;

        /// <param name="_archiveFileExtractor">Responsible for extracting files within a zip file archive.</param>
        /// <param name="_projectFolderUpdater">Perform updating of a project's folder in the database.</param>
        public ArchiveFileProcessor_UpdateFolder(
            IArchiveFileExtractor _archiveFileExtractor,
            IProjectFolderUpdater _projectFolderUpdater
        )
        {
            archiveFileExtractor = _archiveFileExtractor;
            projectFolderUpdater = _projectFolderUpdater;
        }

        /// <summary>
        /// Process a zip file to perform special instructions to update project folders, signified by special data files and not a standard project file.
        /// NOTE: The 'entry' shall be the ".zpupdatefolders" file within the zip archive.
        /// </summary>
        /// <param name="transferData">The <see cref="TransferDataModel"/> object that hold data related to the program's current project transfer.</param>
        /// <param name="entry">The <see cref="ZipArchiveEntry"/> object that represents the ".zpupdatefolders" file within the zip archive.</param>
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
                    string localFolderPath      = thisFolderPath.Replace('\\', Path.DirectorySeparatorChar);

                    string updateFolder         = Path.Combine(transferData.ProjectFolder, localFolderPath);

                    if (!IsInsideFolder(transferData.ProjectFolder, updateFolder))
                    {
                        continue;
                    }

                    string updateFolderName;

                    // For "A\B" the name is "B" and the parent is "A". A root folder gets the
                    // parent path "".
                    int pos1 = localFolderPath.LastIndexOf(Path.DirectorySeparatorChar);
                    if (pos1 == -1)
                    {
                        updateFolderName = localFolderPath;
                    }
                    else
                    {
                        updateFolderName = localFolderPath[(pos1 + 1)..];
                    }

                    string updateFolderPathOnly = "";
                    if (pos1 != -1)
                    {
                        updateFolderPathOnly = localFolderPath[..pos1];
                    }

                    // The database row is updated even when the folder was just created, so a new
                    // folder always gets an 'Active' row.
                    if (Directory.Exists(updateFolder))
                    {
                        // Get the folder name with its actual capitalization, compare, and update if difference.
                        DirectoryInfo fileInfo = new(updateFolder);
                        DirectoryInfo? parentDirectory = fileInfo.Parent;

                        if (parentDirectory is not null)
                        {
                            // Querying the parent for the name returns the name as it is stored on
                            // disk. On a case-insensitive file system, Directory.Exists matches
                            // even when the case differs.
                            string actualFolderName = parentDirectory.GetFileSystemInfos(fileInfo.Name)[0].Name;

                            if (updateFolderName != actualFolderName)
                            {
                                // pos2 always exists, because updateFolder is the project folder
                                // combined with a relative path.
                                int pos2 = updateFolder.LastIndexOf(Path.DirectorySeparatorChar);

                                string tempFolderPath = updateFolder[..pos2] +
                                    Path.DirectorySeparatorChar +
                                    Guid.NewGuid().ToString();

                                // Moving to a random name and back lets the system rename to a new
                                // case only. A direct move between names that differ only in case
                                // can be rejected on case-insensitive file systems.
                                Directory.Move(updateFolder, tempFolderPath);
                                Directory.Move(tempFolderPath, updateFolder);
                            }
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(updateFolder);
                    }

                    // The name is stored with the case from the instruction file, matching the
                    // disk after the rename above.
                    projectFolderUpdater.Update(transferData, updateFolderPathOnly, updateFolderName);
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
