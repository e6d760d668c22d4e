/*
 * Contract for reading per-user usage figures for a project.
 */
using GalmeFen.Models;

namespace GalmeFen.Projects
{
    public interface IProjectUserUsageRetrieveLocal
    {
        Task<List<ProjectUserUsageModel>> RetrieveAsync(ProjectModel project);
    }
}
