using System.IO;
using System.IO.Compression;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.ProjectData;

namespace ZenvoLix.Transfer.Download
{
    /// <summary>
    /// Responsible for extracting a standard file within a zip file archive.
    /// </summary>
    internal class ArchiveFileProcessor_Standard : IArchiveFileProcessor
    {
        IArchiveFileExtractor archiveFileExtractor;
        IProjectFileCreator projectFileCreator;
        IProjectFileUpdater projectFileUpdater;

        /// <param name="_archiveFileExtractor">Responsible for extracting files within a zip file archive.</param>
        /// <param name="_projectFileCreator">Perform creating of a project's file in the database.</param>
        /// <param name="_projectFileUpdater">Perform updating of a project's file in the database.</param>
        public ArchiveFileProcessor_Standard(
            IArchiveFileExtractor _archiveFileExtractor,
            IProjectFileCreator _projectFileCreator,
            IProjectFileUpdater _projectFileUpdater
        )
        {
            archiveFileExtractor = _archiveFileExtractor;
            projectFileCreator = _projectFileCreator;
            projectFileUpdater = _projectFileUpdater;
        }

        /// <summary>
        /// Process a zip file to extract a standard file within the archive.
        /// NOTE: The 'entry' shall be a standard file within the project.
        /// </summary>
        /// <param name="transferData">The <see cref="TransferDataModel"/> object that hold data related to the program's current project transfer.</param>
        /// <param name="entry">The <see cref="ZipArchiveEntry"/> object that represents a standard project file within the zip archive.</param>
        public void Process(TransferDataModel transferData, ZipArchiveEntry entry)
        {
            try
            {
                string extractedFilePath = string.Empty;

                // The entry FullName keeps the folder structure, so the file is written at the
                // same relative path under the project folder.
                string localFilePath    = entry.FullName.Replace('\\', Path.DirectorySeparatorChar);
                extractedFilePath       = Path.Combine(transferData.ProjectFolder, localFilePath);

                // Unlike the instruction processors, an entry outside the project folder aborts
                // the whole unpack instead of being skipped.
                if (!IsInsideFolder(transferData.ProjectFolder, extractedFilePath))
                {
                    throw new IOException($"Archive entry '{entry.FullName}' resolves outside of the project folder.");
                }

                string folderPath      = "";
                // For "A\B\c.txt" this gives the folder path "A/B", and "" for files at the root.
                // The file name comes from entry.Name.
                int pos1 = localFilePath.LastIndexOf(Path.DirectorySeparatorChar);
                if (pos1 != -1)
                {
                    folderPath = localFilePath[..pos1];
                }

                archiveFileExtractor.Extract(entry, extractedFilePath);

                string fileModifyDate;
                // This stays at "0" if the path is too long, because only the date has a fallback.
                string fileSize = "0";

                try
                {
                    FileInfo thisFileInfo = new(extractedFilePath);
                    fileModifyDate = thisFileInfo.LastWriteTimeUtc.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    fileSize = thisFileInfo.Length.ToString();

                    // If the file path is over 260 characters, use system time.
                }
                catch (PathTooLongException)
                {
                    fileModifyDate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
                catch
                {
                    throw;
                }

                // Create followed by Update mirrors the folder insert-then-update pattern, so the
                // row is written whether or not it already exists.
                projectFileCreator.Create(transferData, folderPath, entry.Name, fileSize, fileModifyDate, "0");

                projectFileUpdater.Update(transferData, folderPath, entry.Name, fileSize, fileModifyDate, "0");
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
