/*
 * Declares reading a transfer's status as a string.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    internal interface ITransferStatusGetter
    {
        string GetStatus(TransferDataModel transferData);
    }
}
