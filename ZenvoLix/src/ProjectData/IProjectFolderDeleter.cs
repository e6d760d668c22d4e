/*
 * Declares deleting a named folder under a folder path for a transfer.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.ProjectData
{
    internal interface IProjectFolderDeleter
    {
        void Delete(TransferDataModel transferData, string folderPath, string folderName);
    }
}
