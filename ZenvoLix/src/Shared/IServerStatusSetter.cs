/*
 * Declares applying ServerStatusData to a transfer; implementations are keyed local and external.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    public interface IServerStatusSetter
    {
        void SetStatus(TransferDataModel transferData, ServerStatusData serverStatus);
    }
}
