/*
 * Declares a handshake for a transfer, reporting its outcome as a bool.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    public interface IHandShaker
    {
        bool HandShake(TransferDataModel transferData);
    }
}
