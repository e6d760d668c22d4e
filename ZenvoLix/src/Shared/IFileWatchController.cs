/*
 * Declares switching file watching on and off for a given transfer.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    public interface IFileWatchController
    {
        void EnableFileWatcher(TransferDataModel transferData);
        void DisableFileWatcher(TransferDataModel transferData);
    }
}
