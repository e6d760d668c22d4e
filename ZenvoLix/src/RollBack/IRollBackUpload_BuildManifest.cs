/*
 * Declares the rollback step for the BuildManifest upload stage.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface IRollBackUpload_BuildManifest
    {
        void RollBack(TransferDataModel transferData);
    }
}
