/*
 * Declares starting a full check for a transfer and asking whether it is active.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    public interface IFullChecker
    {
        void Start(TransferDataModel transferData);

        bool IsActive(TransferDataModel transferData);
    }
}
