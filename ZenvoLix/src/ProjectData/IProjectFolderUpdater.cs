/*
 * Declares updating a named folder under a folder path for a transfer.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.ProjectData
{
    internal interface IProjectFolderUpdater
    {
        void Update(TransferDataModel transferData, string folderPath, string folderName);
    }
}
