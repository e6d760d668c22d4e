/*
 * Contract for replacing a project's stored user list with the given models.
 */
using GalmeFen.Models;

namespace GalmeFen.Projects
{
    public interface IProjectUpdateUserListLocal
    {
        void UpdateUsers(string projectUserToken, List<ProjectUserModel> projectUserModels);
        Task UpdateUsersAsync(string projectUserToken, List<ProjectUserModel> projectUserModels);
    }
}
