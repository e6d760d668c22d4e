/*
 * Declares recording a string status against one numbered block of a transfer.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Download
{
    internal interface IBlockStatusSetter
    {
        void SetStatus(TransferDataModel transferData, int blockNumber, string status);
    }
}
