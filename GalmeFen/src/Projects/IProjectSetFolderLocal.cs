/*
 * Contract for assigning a local folder to a project token, reporting success.
 */
using GalmeFen.Models;

namespace GalmeFen.Projects
{
    internal interface IProjectSetFolderLocal
    {
        bool SetFolder(Guid projectUserToken, string folderPath);
        Task<bool> SetFolderAsync(Guid projectUserToken, string folderPath);
    }
}
