/*
 * Declares restarting a transfer from its TransferDataModel alone.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    internal interface IRestartTransferExternal
    {
        void Restart(TransferDataModel transferData);
    }
}
