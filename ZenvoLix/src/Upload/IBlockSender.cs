/*
 * Declares sending one numbered block's string data, reporting the outcome as a bool.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    internal interface IBlockSender
    {
        bool SendBlock(TransferDataModel transferData, int blockNumber, string blockData);
    }
}
