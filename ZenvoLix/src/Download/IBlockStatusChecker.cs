/*
 * Declares a bool check of block status for a transfer.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Download
{
    public interface IBlockStatusChecker
    {
        bool Check(TransferDataModel transferData);
    }
}
