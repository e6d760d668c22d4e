/*
 * Declares getting a transfer's receivers as a single string.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    internal interface IReceiverGetter
    {
        string GetReceivers(TransferDataModel transferData);
    }
}
