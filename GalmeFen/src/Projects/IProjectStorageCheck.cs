/*
 * Contract for checking storage for a given number of users, starting from either a folder path or
 * an existing project.
 */
using GalmeFen.Models;
using LorraLix.Models;

namespace GalmeFen.Projects
{
    public interface IProjectStorageCheck
    {
        StorageModel CheckStorage(string folderPath, int numberOfUsers, Settings settings);
        Task<StorageModel> CheckStorageAsync(string folderPath, int numberOfUsers, Settings settings);

        /// <summary>
        /// Overloads taking a project instead of a folder path.
        /// </summary>
        StorageModel CheckStorage(ProjectModel project, int numberOfUsers, Settings settings);
        Task<StorageModel> CheckStorageAsync(ProjectModel project, int numberOfUsers, Settings settings);
    }
}
