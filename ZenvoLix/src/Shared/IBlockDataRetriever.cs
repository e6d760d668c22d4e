/*
 * Declares fetching BlockData for a transfer, optionally by status, in ascending order by default.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    internal interface IBlockDataRetriever
    {
        BlockData GetBlockData(TransferDataModel transferData, string status = null, 
            Ordering ordering = Ordering.Ascending);
    }
}
