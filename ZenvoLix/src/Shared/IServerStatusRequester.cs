/*
 * Declares requesting server status for a transfer, returned as a raw string.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    public interface IServerStatusRequester
    {
        string Request(TransferDataModel transferData);
    }
}
