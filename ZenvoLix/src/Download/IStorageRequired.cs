using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Download
{
    /// <summary>
    /// Declares computing the storage total a transfer requires, as a long.
    /// </summary>
    internal interface IStorageRequired
    {
        long TotalStorage(TransferDataModel transferData);
    }
}
