/*
 * Public contract with one method taking a TransferDataModel and returning nothing.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    public interface ITransferTimeSetter
    {
        void UpdateTransferStartTime(TransferDataModel transferData);
    }
}
