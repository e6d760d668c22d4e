/*
 * Declares the rollback step for the BuildOutput upload stage.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface IRollBackUpload_BuildOutput
    {
        void RollBack(TransferDataModel transferData);
    }
}
