/*
 * Declares upload block processing; Download.IBlockProcessor shares this interface name.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    public interface IBlockProcessor
    {
        void ProcessBlocks(TransferDataModel transferData);
    }
}
