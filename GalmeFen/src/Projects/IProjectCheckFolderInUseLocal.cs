/*
 * Contract for asking whether a folder path is already in use locally.
 */
namespace GalmeFen.Projects
{
    public interface IProjectCheckFolderInUseLocal
    {
        bool FolderInUse(string folderPath);
        Task<bool> FolderInUseAsync(string folderPath);
    }
}
