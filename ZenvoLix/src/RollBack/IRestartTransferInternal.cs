/*
 * Declares restarting a transfer using supplied client and server status strings.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface IRestartTransferInternal
    {
        void Restart(TransferDataModel transferData, string clientStatus, string serverStatus);
    }
}
