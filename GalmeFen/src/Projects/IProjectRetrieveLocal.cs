/*
 * Contract for finding a local project either by its root folder or by its project user token.
 */
using GalmeFen.Models;

namespace GalmeFen.Projects
{
    public interface IProjectRetrieveLocal
    {
        ProjectModel GetProjectByFolder(string rootPath );
        Task<ProjectModel> GetProjectByFolderAsync(string rootPath);
        ProjectModel GetProjectByToken(Guid projectUserToken);
        Task<ProjectModel> GetProjectByTokenAsync(Guid projectUserToken);
    }
}
