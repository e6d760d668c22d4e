using Microsoft.Extensions.DependencyInjection;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.Shared;

namespace ZenvoLix.Transfer.Upload;

/// <summary>
/// Processes the building of the output stage file.
/// </summary>
/// <remarks>
/// Instanced 1 per Transfer; disposed after every
/// thrown exception or at the end of processing.
/// </remarks>
/// <param name="_folderDataRetrieve">
/// Injected instance of object used for retrieving folder transfer data.
/// </param>
/// <param name="_fileDataRetrieve">
/// Injected instance of object used for retrieving file transfer data.
/// </param>
/// <param name="_specialFile">
/// Injected instance of object used for the TXT special zp files.
/// </param>
/// <param name="_outputBuilder">
/// Injected instance of object used for building the output stage file.
/// </param>
/// <param name="_subStageProcessor">
/// Injected instance of object used for doing message handling.
/// </param>
internal class OutputBuildProcessor([FromKeyedServices("folder")] ITransferListRetriever _folderDataRetrieve,
    [FromKeyedServices("file")] ITransferListRetriever _fileDataRetrieve,
    ISpecialFile _specialFile,
    IOutputBuilder _outputBuilder,
    ISubStageProcessor _subStageProcessor) : IOutputBuildProcessor
{
    /// <summary>
    /// The three extensions name hidden list files under the transfer's temp folder; CreateFile and
    /// DeleteFile must be given the same value to hit the same file.
    /// </summary>
    private const string UploadFoldersExtension = "zpuploadfolders";
    private const string DeleteFoldersExtension = "zpdeletefolders";
    private const string DeleteFilesExtension = "zpdeletefiles";

    /// <inheritdoc/>
    public bool Process(TransferDataModel transferData)
    {
        try
        {
            _subStageProcessor.ClearMessages(transferData);

            // Folder and file lists are read separately by status; "Active" means to upload,
            // "Deleted" means to remove.
            List<string> uploadFolders = _folderDataRetrieve.GetTransferList(transferData, "Active");
            List<string> deleteFolders = _folderDataRetrieve.GetTransferList(transferData, "Deleted");
            List<string> uploadFiles = _fileDataRetrieve.GetTransferList(transferData, "Active");
            List<string> deleteFiles = _fileDataRetrieve.GetTransferList(transferData, "Deleted");

            // Returning false tells the caller there is nothing to sync, so no output is built and
            // no list file is written.
            if (uploadFolders.Count == 0
                && deleteFolders.Count == 0
                && uploadFiles.Count == 0
                && deleteFiles.Count == 0)
            {
                // No files nor folders to sync:
                return false;
            }

            // Folder uploads travel as one list file appended to the upload list rather than as
            // entries of their own.
            if (uploadFolders.Count > 0)
            {
                uploadFiles.Add(_specialFile.CreateFile(transferData, OutputBuildProcessor.UploadFoldersExtension,
                    uploadFolders));
            }

            if (deleteFolders.Count > 0)
            {
                uploadFiles.Add(_specialFile.CreateFile(transferData, OutputBuildProcessor.DeleteFoldersExtension,
                    deleteFolders));
            }

            if (deleteFiles.Count > 0)
            {
                uploadFiles.Add(_specialFile.CreateFile(transferData, OutputBuildProcessor.DeleteFilesExtension,
                    deleteFiles));
            }

            // The list files must still exist here because the builder receives their paths;
            // deleting them earlier would hand it missing files.
            _outputBuilder.BuildOutput(transferData, uploadFiles);

            // Cleanup checks the same counts used at creation, so only files written in this call
            // are removed. If BuildOutput throws, these deletes are skipped and the files stay on
            // disk.
            if (uploadFolders.Count > 0)
            {
                _specialFile.DeleteFile(transferData, OutputBuildProcessor.UploadFoldersExtension);
            }

            if (deleteFolders.Count > 0)
            {
                _specialFile.DeleteFile(transferData, OutputBuildProcessor.DeleteFoldersExtension);
            }

            if (deleteFiles.Count > 0)
            {
                _specialFile.DeleteFile(transferData, OutputBuildProcessor.DeleteFilesExtension);
            }

            return true;
        }
        catch
        {
            throw;
        }
    }
}
