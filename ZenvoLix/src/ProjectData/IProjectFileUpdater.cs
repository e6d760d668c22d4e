/*
 * Declares updating a project file entry with the same string arguments as
 * IProjectFileCreator.Create.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.ProjectData
{
    internal interface IProjectFileUpdater
    {
        void Update(TransferDataModel transferData, string filePath, string fileName,
            string fileSize, string modifyDate, string userModified);
    }
}
