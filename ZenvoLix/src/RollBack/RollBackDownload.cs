/*
 * Walks a download backwards, one stage per loop pass, from its current state toward a target
 * state, undoing each stage's work on the way. Each pass first clears the stage messages stored
 * under the current state's name. It then picks the stage before the current one and, for
 * DownloadBlocks and the two block-list stages, calls the matching undo helper. The loop stops
 * once the current state equals the target, or when it reaches ServerHandshake, FullCheck, the
 * storage-check stages or any state not listed.
 */
using static ZenvoLix.Transfer.PelmerexDownload;
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack {
    internal class RollBackDownload : IRollBackDownload {
        private IStageMessageRemover subStageMessageRemover;
        private IRollBackDownload_DownloadBlocks rollBackDownloadBlocks;
        private IRollBackDownload_AwaitBlockList rollBackAwaitBlockList;
        public RollBackDownload(IStageMessageRemover _subStageMessageRemover
                                , IRollBackDownload_DownloadBlocks _rollBackDownloadBlocks
                                , IRollBackDownload_AwaitBlockList _rollBackAwaitBlockList) {
            subStageMessageRemover = _subStageMessageRemover;
            rollBackDownloadBlocks = _rollBackDownloadBlocks;
            rollBackAwaitBlockList = _rollBackAwaitBlockList;
        }

        /// <summary>
        /// Manages rolling back a download
        /// </summary>
        public void RollBack(TransferDataModel transferData
                             , DownloadStates currentState
                             , DownloadStates targetState) {
            bool rolledBack = false;
            // Example: current ProcessFiles, target AwaitBlockList. Pass 1 clears the ProcessFiles
            // messages and moves to DownloadBlocks. Pass 2 resets the blocks and moves to
            // AwaitBlockList. Pass 3 deletes the block rows, finds that current equals target and
            // stops, so the target stage is undone too.
            while (!rolledBack) {
                subStageMessageRemover.RemoveMessages(transferData, currentState.ToString());
                DownloadStates previousState = currentState;
                switch (currentState) {
                    // These end stages have no undo step of their own and only lead back to
                    // ProcessFiles.
                    case DownloadStates.CleaningTempData:
                    case DownloadStates.ScheduleFullCheck:
                    case DownloadStates.EnableWatcher:
                        previousState = DownloadStates.ProcessFiles;
                        break;
                    case DownloadStates.DisableWatcher:
                    case DownloadStates.ProcessFiles:
                        previousState = DownloadStates.DownloadBlocks;
                        break;
                    case DownloadStates.DownloadBlocks:
                        rollBackDownloadBlocks.RollBack(transferData);
                        previousState = DownloadStates.AwaitBlockList;
                        break;
                    case DownloadStates.AwaitBlockList:
                    case DownloadStates.RetrieveBlockList:
                        rollBackAwaitBlockList.RollBack(transferData);
                        previousState = DownloadStates.ServerHandshake;
                        break;
                    // If the target lies after the starting state, it is never matched, and the
                    // walk keeps undoing stages until it stops here.
                    case DownloadStates.ServerHandshake:
                    case DownloadStates.FullCheck:
                    case DownloadStates.StorageCheck:
                    case DownloadStates.AwaitStorageCheck:
                        rolledBack = true;
                        break;
                    default:
                        rolledBack = true;
                        break;
                }

                // This check runs after the switch, so the message removal and undo helper for the
                // target stage have already run.
                if (currentState == targetState) {
                    rolledBack = true;
                } else {
                    currentState = previousState;
                }
            }
        }
    }
}
