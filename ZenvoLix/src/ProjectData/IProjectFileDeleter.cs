/*
 * Declares deleting a named item under a folder path for a transfer.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.ProjectData
{
    internal interface IProjectFileDeleter
    {
        void Delete(TransferDataModel transferData, string folderPath, string itemName);
    }
}
