/*
 * Declares processing a transfer's block list, reporting the outcome as a bool.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Download
{
    public interface IBlockListProcessor
    {
        bool Process(TransferDataModel transferData);
    }
}
