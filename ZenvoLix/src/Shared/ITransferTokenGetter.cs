/*
 * Declares reading a transfer's token as a string.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    internal interface ITransferTokenGetter
    {
        string GetTransferToken(TransferDataModel transferData);
    }
}
