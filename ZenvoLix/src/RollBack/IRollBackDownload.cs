/*
 * Declares rolling a download back from one PelmerexDownload.DownloadStates value to a target
 * value.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface IRollBackDownload
    {
        void RollBack(TransferDataModel transferData, PelmerexDownload.DownloadStates currentState,
            PelmerexDownload.DownloadStates targetState);
    }
}
