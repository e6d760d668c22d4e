/*
 * Contract for creating projects. `Register` starts one from a folder, a type and a user list.
 * `RegisterUser` joins an existing project through an access token and a local root path.
 */
using GalmeFen.Helper;
using GalmeFen.Models;
using LorraLix.Models;

namespace GalmeFen.Projects
{
    public interface IProjectCreate
    {
        ProjectModel Register(string projectFolder, ProjectTypes projectType, List<ProjectUserModel> projectUsers, Settings settings);
        Task<ProjectModel> RegisterAsync(string projectFolder, ProjectTypes projectType, List<ProjectUserModel> projectUsers, Settings settings);

        /// <summary>
        /// Takes an access token instead of a project type and user list.
        /// </summary>
        ProjectModel RegisterUser(string accessToken, string rootPath, Settings settings);
        Task<ProjectModel> RegisterUserAsync(string accessToken, string rootPath, Settings settings);
    }
}
