/*
 * Declares the rollback step for the SendManifest upload stage.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface IRollBackUpload_SendManifest
    {
        void RollBack(TransferDataModel transferData);
    }
}
