/*
 * Declares the rollback step for the SendBlocks upload stage.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface IRollBackUpload_SendBlocks
    {
        void RollBack(TransferDataModel transferData);
    }
}
