/*
 * Contract for registering a project with the external service. It can register by folder, using a
 * new project user token, type, login token and root path, or by user, using an access token and
 * root path.
 */
using GalmeFen.Helper;
using GalmeFen.Models;
using LorraLix.Models;

namespace GalmeFen.Projects
{
    public interface IProjectRegisterExternal
    {
        ProjectCreateModel RegisterByFolder(Guid projectUserToken, ProjectTypes projectType, string loginToken, string rootPath, Settings settings);
        Task<ProjectCreateModel> RegisterByFolderAsync(Guid projectUserToken, ProjectTypes projectType, string loginToken, string rootPath, Settings settings);

        /// <summary>
        /// Variant for joining through an access token; no project type or login token is passed.
        /// </summary>
        ProjectCreateModel RegisterByUser(string accessToken, string rootPath, Settings settings);
        Task<ProjectCreateModel> RegisterByUserAsync(string accessToken, string rootPath, Settings settings);
    }
}
