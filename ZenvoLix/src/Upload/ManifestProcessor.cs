/*
 * Sends one batch of pending block chain values. It retrieves them, formats them into a single
 * Base64 string, sends it, and on success marks those same chains 'ManifestSent', matched by chain
 * value and SyncID. Because the retriever caps a batch, a large manifest needs repeated calls, and
 * each successful call moves that batch out of 'Pending'.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload;

internal class ManifestProcessor : IManifestProcessor
{
    private readonly IManifestRetriever _manifestRetriever;
    private readonly IManifestFormatter _manifestFormatter;
    private readonly IManifestSender _manifestSender;
    private readonly IBlockStatusUpdater _manifestStatusUpdater;

    public ManifestProcessor(IManifestRetriever _manifestRetriever, IManifestFormatter _manifestFormatter, IManifestSender _manifestSender, IBlockStatusUpdater _manifestStatusUpdater)
    {
        this._manifestRetriever = _manifestRetriever;
        this._manifestFormatter = _manifestFormatter;
        this._manifestSender = _manifestSender;
        this._manifestStatusUpdater = _manifestStatusUpdater;
    }

    /// <summary>
    /// Process the manifest data for preparation to be sent
    /// </summary>
    /// <param name="transferData">The transfer data model</param>
    /// <exception cref="Exception"></exception>
    /// <exception cref="PelmerexFailTokenException"></exception>
    /// <exception cref="PelmerexMessageException"></exception>
    /// <exception cref="PelmerexInformationException"></exception>
    public void ProcessManifest(TransferDataModel transferData)
    {
        try
        {
            List<string>? manifest = _manifestRetriever.RetrieveManifest(transferData);
            // With nothing pending, nothing is sent and no status changes.
            if (manifest == null || manifest.Count == 0)
            {
                return;
            }

            // If the send returns false, the rows stay 'Pending', so a later call picks up the
            // same batch again.
            if (_manifestSender.SendManifest(transferData, _manifestFormatter.Format(manifest)))
            {
                _manifestStatusUpdater.UpdateStatus(transferData, manifest, "ManifestSent");
            }
        }
        catch
        {
            throw;
        }
    }
}
