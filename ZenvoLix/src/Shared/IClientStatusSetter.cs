/*
 * Declares setting a transfer's client status to a given string.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    public interface IClientStatusSetter
    {
        void SetStatus(TransferDataModel transferData, string status);
    }
}
