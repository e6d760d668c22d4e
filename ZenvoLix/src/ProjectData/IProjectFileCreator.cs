/*
 * Declares creating a project file entry from path, name, size, modification date and user, all
 * strings.
 */
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.ProjectData
{
    internal interface IProjectFileCreator
    {
        void Create(TransferDataModel transferData, string filePath, string fileName,
            string fileSize, string modifyDate, string userModified);
    }
}
