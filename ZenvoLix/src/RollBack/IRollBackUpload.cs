/*
 * Declares rolling an upload back between two PelmerexUpload.UploadStates values, current and
 * target.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface IRollBackUpload
    {
        void RollBack(TransferDataModel transferData, PelmerexUpload.UploadStates currentState,
            PelmerexUpload.UploadStates targetState);
    }
}
