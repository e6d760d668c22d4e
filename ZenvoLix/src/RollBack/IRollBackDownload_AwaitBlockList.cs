/*
 * Declares the rollback step for the AwaitBlockList download stage.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface IRollBackDownload_AwaitBlockList
    {
        void RollBack(TransferDataModel transferData);
    }
}
