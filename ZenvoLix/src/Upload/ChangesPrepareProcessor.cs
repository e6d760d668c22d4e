/*
 * Rebuilds the change lists for one sync. It clears the sub-stage messages, reads a single cut-off
 * time, then runs the folder preparer and the file preparer in that order with that same cut-off.
 * The two preparers are injected under the keys "folder" and "file" and share one interface, so
 * only those keys tell them apart. Each step reports itself as step 1 or 2 of the stage count, and
 * any exception passes through unchanged.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenvoLix.Transfer.Models;
using ZenvoLix.Transfer.Shared;

namespace ZenvoLix.Transfer.Upload;

internal class ChangesPrepareProcessor : IChangesPrepareProcessor
{
    private readonly ITransferTimeRetriever _uploadTimeRetriever;
    private readonly IChangesPreparer _folderChangePreparer;
    private readonly IChangesPreparer _fileChangePreparer;
    private readonly ISubStageProcessor _subStageProcessor;
    /// <summary>
    /// Equals the number of AddMessage steps below, so adding a preparer means raising this count
    /// and renumbering the steps.
    /// </summary>
    private const int BuildChangesListStageCount = 2;

    public ChangesPrepareProcessor(ITransferTimeRetriever _uploadTimeRetriever, [FromKeyedServices("folder")] IChangesPreparer _folderChangePreparer, [FromKeyedServices("file")] IChangesPreparer _fileChangePreparer, ISubStageProcessor _subStageProcessor)
    {
        this._uploadTimeRetriever = _uploadTimeRetriever;
        this._folderChangePreparer = _folderChangePreparer;
        this._fileChangePreparer = _fileChangePreparer;
        this._subStageProcessor = _subStageProcessor;
    }

    /// <summary>
    /// Prepare the change list in database for upload
    /// </summary>
    /// <param name="transferData">The transfer data model</param>
    /// <exception cref="Exception"></exception>
    /// <exception cref="PelmerexFailTokenException"></exception>
    /// <exception cref="PelmerexMessageException"></exception>
    /// <exception cref="PelmerexInformationException"></exception>
    public void Process(TransferDataModel transferData)
    {
        try
        {
            _subStageProcessor.ClearMessages(transferData);
            // Read once and passed to both preparers, so folder rows and file rows are selected
            // against the same cut-off value.
            string cutOffDate = _uploadTimeRetriever.GetSyncTime(transferData);

            _subStageProcessor.AddMessage(transferData, "Finding folder changes", BuildChangesListStageCount, 1);
            _folderChangePreparer.Prepare(transferData, cutOffDate);

            _subStageProcessor.AddMessage(transferData, "Finding file changes", BuildChangesListStageCount, 2);
            // Runs after the folder list is rebuilt, so if the folder step throws, the file list
            // is not rebuilt at all.
            _fileChangePreparer.Prepare(transferData, cutOffDate);
        }
        catch
        {
            throw;
        }
    }
}
