/*
 * Declares the rollback step for the DownloadBlocks download stage.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface IRollBackDownload_DownloadBlocks
    {
        void RollBack(TransferDataModel transferData);
    }
}
