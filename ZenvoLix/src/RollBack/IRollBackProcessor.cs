/*
 * Declares the public rollback entry, taking new client and server transfer status strings.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.RollBack
{
    public interface IRollBackProcessor
    {
        void Process(TransferDataModel transferData, string newTransferStatus, string newServerTransferStatus);
    }
}
