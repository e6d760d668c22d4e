/*
 * Contract for reading a project's size data by project user token.
 */
using GalmeFen.Models;

namespace GalmeFen.Projects
{
    public interface IProjectGetSizeLocal
    {
        ProjectSizeModel GetProjectSize(string projectUserToken);
        Task<ProjectSizeModel> GetProjectSizeAsync(string projectUserToken);
    }
}
