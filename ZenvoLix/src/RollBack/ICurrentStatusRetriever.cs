/*
 * Declares reading a transfer's client and server status strings through two out parameters.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface ICurrentStatusRetriever
    {
        void GetStatus(TransferDataModel transferData, out string clientStatus, out string serverStatus);
    }
}
