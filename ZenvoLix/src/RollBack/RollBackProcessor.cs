/*
 * Drives the restart of a transfer. It reads the stored client and server statuses, undoes local
 * work back to the requested stage, asks the server to restart, writes the requested statuses and
 * marks pending restart requests as processed. If both stored statuses already read COMPLETE, only
 * the remote restart and the finaliser run, with no local roll-back and no status reset. Uploads
 * (TransferType SYNCUP) and all other types, which are treated as downloads, use separate state
 * enums and roll-back walkers. The local undo runs before the remote restart, and the status reset
 * only after both, so an exception leaves the old status stored.
 */
using static ZenvoLix.Transfer.PelmerexDownload;
using ZenvoLix.Transfer.Models;
using static ZenvoLix.Transfer.PelmerexUpload;

namespace ZenvoLix.Transfer.RollBack {
    internal class RollBackProcessor : IRollBackProcessor {
        private ICurrentStatusRetriever currentStatusRetreiver;
        private IRollBackDownload rollBackDownload;
        private IRollBackUpload rollBackUpload;
        private IRestartTransferExternal restartTransferExternal;
        private IRestartTransferInternal restartTransferInternal;
        private IRollBackFinaliser rollBackFinaliser;

        public RollBackProcessor(ICurrentStatusRetriever _currentStatusRetreiver
                                , IRollBackDownload _rollBackDownload
                                , IRollBackUpload _rollBackUpload
                                , IRestartTransferExternal _restartTransferExternal
                                , IRestartTransferInternal _restartTransferInternal
                                , IRollBackFinaliser _rollBackFinaliser) {
            currentStatusRetreiver = _currentStatusRetreiver;
            rollBackDownload = _rollBackDownload;
            rollBackUpload = _rollBackUpload;
            restartTransferExternal = _restartTransferExternal;
            restartTransferInternal = _restartTransferInternal;
            rollBackFinaliser = _rollBackFinaliser;
        }

        /// <summary>
        /// Main method for processing restarts.
        /// </summary>
        public void Process(TransferDataModel transferData, string newTransferStatus, string newServerTransferStatus) {
            try {
                // Grab our current state before we start
                string curTransferStatus;
                string curServerTransferStatus;
                // If no row exists, both values come back empty. That fails the COMPLETE check
                // below and also fails enum parsing.
                currentStatusRetreiver.GetStatus(transferData, out curTransferStatus, out curServerTransferStatus);

                // Should only be performed if the download/upload is complete (a slim chance, but will prevent accidental over-processing)
                if (curTransferStatus.Equals("COMPLETE", StringComparison.CurrentCultureIgnoreCase)
                    && curServerTransferStatus.Equals("COMPLETE", StringComparison.CurrentCultureIgnoreCase)) {
                    restartTransferExternal.Restart(transferData);
                    rollBackFinaliser.Finalise(transferData);
                    return;
                }

                // Only the exact string SYNCUP selects the upload path; any other value, including
                // null, goes down the download path.
                if (transferData.TransferType == "SYNCUP") {
                    // Upload
                    UploadStates curState;
                    // An unparsable or empty stored status starts the walk at CleaningTempData, so
                    // the walk passes through every undo helper on its way to the target.
                    if (!Enum.TryParse<UploadStates>(curTransferStatus, out curState)) {
                        curState = UploadStates.CleaningTempData;
                    }
                    UploadStates targetState;
                    // An unparsable target falls back to ServerHandshake, where the walker stops,
                    // so the full roll-back runs. The raw newTransferStatus string, not this
                    // parsed value, is what gets written to the database afterwards.
                    if (!Enum.TryParse<UploadStates>(newTransferStatus, out targetState)) {
                        targetState = UploadStates.ServerHandshake;
                    }
                    rollBackUpload.RollBack(transferData, curState, targetState);
                } else {
                    // Download
                    DownloadStates curState;
                    // Enum.TryParse also accepts numeric strings. An undefined number lands in the
                    // walker's default case and stops the walk after one pass.
                    if (!Enum.TryParse<DownloadStates>(curTransferStatus, out curState)) {
                        curState = DownloadStates.CleaningTempData;
                    }
                    DownloadStates targetState;
                    if (!Enum.TryParse<DownloadStates>(newTransferStatus, out targetState)) {
                        targetState = DownloadStates.ServerHandshake;
                    }
                    rollBackDownload.RollBack(transferData, curState, targetState);
                }

                // Initiate the transfer
                restartTransferExternal.Restart(transferData);

                // Reset our status
                restartTransferInternal.Restart(transferData, newTransferStatus, newServerTransferStatus);

                // Finalise restart
                rollBackFinaliser.Finalise(transferData);
            } catch {
                throw;
            }
        }
    }
}
