/*
 * Declares cleaning up for a transfer, given its TransferDataModel.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    public interface ITransferCleaner
    {
        void Clean(TransferDataModel transferData);
    }
}
