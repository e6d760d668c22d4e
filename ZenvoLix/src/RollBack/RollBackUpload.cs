/*
 * Walks an upload backwards, stage by stage, from its current state to a target state, undoing
 * each stage's work through a dedicated helper. Every pass clears the stage messages stored under
 * the current state's name, runs the undo helper for that stage if it has one, and moves to the
 * stage before it. The chain runs from CleaningTempData or AwaitServerCompletion through
 * SendBlocks, SendManifest, BuildManifest, BuildOutput and PrepareChanges to ServerHandshake. The
 * walk ends when the current state equals the target, which is itself undone first, or at
 * ServerHandshake, FullCheck or any state not listed.
 */
using ZenvoLix.Transfer.Models;
using static ZenvoLix.Transfer.PelmerexUpload;

namespace ZenvoLix.Transfer.RollBack {
    internal class RollBackUpload : IRollBackUpload {
        private IStageMessageRemover subStageMessageRemover;
        private IRollBackUpload_SendBlocks rollBackSendBlocks;
        private IRollBackUpload_SendManifest rollBackSendManifest;
        private IRollBackUpload_BuildManifest rollBackBuildManifest;
        private IRollBackUpload_BuildOutput rollBackBuildOutput;
        private IRollBackUpload_PrepareChanges rollBackPrepareChanges;
        public RollBackUpload(IStageMessageRemover _subStageMessageRemover,
                               IRollBackUpload_SendBlocks _rollBackSendBlocks,
                               IRollBackUpload_SendManifest _rollBackSendManifest,
                               IRollBackUpload_BuildManifest _rollBackBuildManifest,
                               IRollBackUpload_BuildOutput _rollBackBuildOutput,
                               IRollBackUpload_PrepareChanges _rollBackPrepareChanges) {
            subStageMessageRemover = _subStageMessageRemover;
            rollBackSendBlocks = _rollBackSendBlocks;
            rollBackSendManifest = _rollBackSendManifest;
            rollBackBuildManifest = _rollBackBuildManifest;
            rollBackBuildOutput = _rollBackBuildOutput;
            rollBackPrepareChanges = _rollBackPrepareChanges;
        }

        /// <summary>
        /// Manages rolling back an upload
        /// </summary>
        public void RollBack(TransferDataModel transferData
                             , UploadStates currentState
                             , UploadStates targetState) {
            bool rolledBack = false;
            // Example: current SendManifest, target BuildOutput. Pass 1 undoes SendManifest and
            // moves to BuildManifest. Pass 2 undoes BuildManifest and moves to BuildOutput. Pass 3
            // undoes BuildOutput, matches the target and stops, leaving PrepareChanges untouched.
            while (!rolledBack) {
                try {
                    // Messages are selected by the enum member's name, so renaming an UploadStates
                    // member changes which stored messages are removed.
                    subStageMessageRemover.RemoveMessages(transferData, currentState.ToString());
                    UploadStates previousState = currentState;
                    switch (currentState) {
                        case UploadStates.CleaningTempData:
                        // Neither of these stages has its own undo step; both only lead back to
                        // SendBlocks.
                        case UploadStates.AwaitServerCompletion:
                            previousState = UploadStates.SendBlocks;
                            break;
                        case UploadStates.SendBlocks:
                            rollBackSendBlocks.RollBack(transferData);
                            previousState = UploadStates.SendManifest;
                            break;
                        case UploadStates.SendManifest:
                            rollBackSendManifest.RollBack(transferData);
                            previousState = UploadStates.BuildManifest;
                            break;
                        case UploadStates.BuildManifest:
                            rollBackBuildManifest.RollBack(transferData);
                            previousState = UploadStates.BuildOutput;
                            break;
                        case UploadStates.BuildOutput:
                            rollBackBuildOutput.RollBack(transferData);
                            previousState = UploadStates.PrepareChanges;
                            break;
                        case UploadStates.PrepareChanges:
                            rollBackPrepareChanges.RollBack(transferData);
                            previousState = UploadStates.ServerHandshake;
                            break;
                        // If the target lies after the starting state, it is never matched, and
                        // the walk undoes every stage down to this point before stopping.
                        case UploadStates.ServerHandshake:
                        case UploadStates.FullCheck:
                            rolledBack = true;
                            break;
                        default:
                            rolledBack = true;
                            break;
                    }

                    // An exception from any helper ends the walk partway, with the stages already
                    // visited left undone.
                    if (currentState == targetState) {
                        rolledBack = true;
                    } else {
                        currentState = previousState;
                    }
                } catch {
                    throw;
                }
            }
        }
    }
}
