/*
 * Declares storing a block chain string under a block index for a transfer.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    internal interface IBlockChainStore
    {
        void StoreBlockChain(TransferDataModel transferData, string blockIndex, string blockChain);
    }
}
