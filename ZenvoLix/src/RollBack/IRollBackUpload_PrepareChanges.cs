/*
 * Declares the rollback step for the PrepareChanges upload stage.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface IRollBackUpload_PrepareChanges
    {
        void RollBack(TransferDataModel transferData);
    }
}
