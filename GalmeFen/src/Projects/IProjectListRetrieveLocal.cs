/*
 * Contract for listing every locally stored project.
 */
using GalmeFen.Models;

namespace GalmeFen.Projects
{
    public interface IProjectListRetrieveLocal
    {
        List<ProjectModel> GetProjects();
        Task<List<ProjectModel>> GetProjectsAsync();
    }
}
