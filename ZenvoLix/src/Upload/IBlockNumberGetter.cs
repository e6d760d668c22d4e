/*
 * Declares finding a block number by status and counting a transfer's total blocks.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    internal interface IBlockNumberGetter
    {
        int GetBlockNumber(TransferDataModel transferData, string status);

        int GetTotalBlocks(TransferDataModel transferData);
    }
}
