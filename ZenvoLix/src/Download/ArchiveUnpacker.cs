using System.IO;
using System.IO.Compression;
using Microsoft.Extensions.DependencyInjection;
using ZenvoLix.Exceptions;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.Shared;

namespace ZenvoLix.Transfer.Download
{
    /// <summary>
    /// Responsible for unpacking and extracting the files from its archive after downloads.
    /// </summary>
    internal class ArchiveUnpacker : IArchiveUnpacker
    {
        IArchiveFileProcessor specialUpdateFoldersProcessor;
        IArchiveFileProcessor specialDeleteFoldersProcessor;
        IArchiveFileProcessor specialDeleteFilesProcessor;
        IArchiveFileProcessor fileProcessor;

        IErrorHandler errorHandler;

        // Consts
        const string FileType = ".zip";

        /// <param name="_specialUpdateFoldersProcessor">Processor for database special instructions for updating project folders.</param>
        /// <param name="_specialDeleteFoldersProcessor">Processor for database special instructions for deleting project folders.</param>
        /// <param name="_specialDeleteFilesProcessor">Processor for database special instructions for deleting project files.</param>
        /// <param name="_fileProcessor">Processor for adding or updating files in the database database.</param>
        public ArchiveUnpacker(
            [FromKeyedServices("updateFolder")] IArchiveFileProcessor _specialUpdateFoldersProcessor,
            [FromKeyedServices("deleteFolder")] IArchiveFileProcessor _specialDeleteFoldersProcessor,
            [FromKeyedServices("deleteFile")] IArchiveFileProcessor _specialDeleteFilesProcessor,
            [FromKeyedServices("standard")] IArchiveFileProcessor _fileProcessor,
            IErrorHandler _errorHandler
        )
        {
            specialUpdateFoldersProcessor = _specialUpdateFoldersProcessor;
            specialDeleteFoldersProcessor = _specialDeleteFoldersProcessor;
            specialDeleteFilesProcessor = _specialDeleteFilesProcessor;
            fileProcessor = _fileProcessor;

            errorHandler = _errorHandler;
        }

        /// <summary>
        /// NOTE: The end result of this method is the project's database will have the latest updates from the online server, and the project folders will be refreshed, synced with the database.
        /// 1. Unpack our zip file, from the received batches, that has special instruction files to update project folders in the database.
        /// 2. Unpack our zip file, from the received batches, that has special instruction files to delete project folders and update the database.
        /// 3. Unpack our zip file, from the received batches, that has special instruction files to delete project files and update the database.
        /// 4. Unpack our zip file, from the received batches, that contains project files to either create or update in the database.
        /// </summary>
        /// <param name="transferData">The <see cref="TransferDataModel"/> object that hold data related to the program's current project transfer.</param>
        public void Unpack(TransferDataModel transferData)
        {
            try
            {
                // Make sure the project folder exist.
                Directory.CreateDirectory(transferData.ProjectFolder);

                // The archive is expected at TempFolderPath/TransferToken/TransferToken.zip.
                using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(transferData.Settings.TempFolderPath, transferData.TransferToken, transferData.TransferToken + FileType)))
                {
                    // The list is copied so that processed instruction entries can be removed.
                    // Whatever is left is treated as a standard project file.
                    List<ZipArchiveEntry> entryList = archive.Entries.ToList();

                    // Extract and process zip files within the main zip archive, that has special instructions to update project folders in the database.
                    var thisEntries = entryList.Where(thisEntry =>
                    {
                        return Path.GetExtension(thisEntry.Name).Equals(".zpupdatefolders", StringComparison.OrdinalIgnoreCase);
                    }).ToList();

                    // ToList never returns null, so this check always passes. An empty list simply
                    // does nothing.
                    if (thisEntries is not null)
                    {
                        foreach (ZipArchiveEntry thisEntry in thisEntries)
                        {
                            specialUpdateFoldersProcessor.Process(transferData, thisEntry);

                            entryList.Remove(thisEntry);
                        }
                    }


                    // Extract and process zip files within the main zip archive, that has special instructions to delete project folders and update the database.
                    var thisEntries2 = entryList.Where(thisEntry =>
                    {
                        return Path.GetExtension(thisEntry.Name).Equals(".zpdeletefolders", StringComparison.OrdinalIgnoreCase);
                    }).ToList();

                    if (thisEntries2 is not null)
                    {
                        foreach (ZipArchiveEntry thisEntry in thisEntries2)
                        {
                            specialDeleteFoldersProcessor.Process(transferData, thisEntry);

                            entryList.Remove(thisEntry);
                        }
                    }


                    // Extract and process zip files within the main zip archive, that has special instructions to delete project files and update the database.
                    var thisEntries3 = entryList.Where(thisEntry =>
                    {
                        return Path.GetExtension(thisEntry.Name).Equals(".zpdeletefiles", StringComparison.OrdinalIgnoreCase);
                    }).ToList();

                    if (thisEntries3 is not null)
                    {
                        foreach (ZipArchiveEntry thisEntry in thisEntries3)
                        {
                            specialDeleteFilesProcessor.Process(transferData, thisEntry);

                            entryList.Remove(thisEntry);
                        }
                    }

                    // Extract and process zip files within the main zip archive.
                    foreach (ZipArchiveEntry thisEntry in entryList)
                    {
                        // The error state is checked before each standard file, so a critical
                        // error stops the extraction between files. The instruction phases do not
                        // check it.
                        if (errorHandler.GetErrorData(transferData).IsCritical) throw new PelmerexStoppedException();

                        fileProcessor.Process(transferData, thisEntry);
                    }
                }

            }
            catch
            {
                throw;
            }
        }
    }
}
