/*
 * Internal contract returning a time value, as a string, for a given TransferDataModel.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Upload
{
    internal interface ITransferTimeRetriever
    {
        string GetSyncTime(TransferDataModel transferData);
    }
}
