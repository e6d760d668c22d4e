using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Download
{
    /// <summary>
    /// Declares a bool storage check of a transfer against temp and destination locations.
    /// </summary>
    public interface IStorageChecker
    {
        bool CheckStorage(TransferDataModel transferData, string tempLocation, string destinationLocation);
    }
}
