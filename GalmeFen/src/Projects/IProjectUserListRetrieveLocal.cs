/*
 * Contract for reading a project's user list from local data.
 */
using GalmeFen.Models;

namespace GalmeFen.Projects
{
    public interface IProjectUserListRetrieveLocal
    {
        List<ProjectUserModel> Retrieve(ProjectModel project);
        Task<List<ProjectUserModel>> RetrieveAsync(ProjectModel project);
    }
}
