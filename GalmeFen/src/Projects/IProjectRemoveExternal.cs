/*
 * Contract for removing a project from the external service by project user token.
 */
using LorraLix.Models;

namespace GalmeFen.Projects
{
    internal interface IProjectRemoveExternal
    {
        bool Remove(string projectUserToken, Settings settings);
        Task<bool> RemoveAsync(string projectUserToken, Settings settings);
    }
}
