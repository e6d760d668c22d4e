/*
 * Contract for the full removal of a project by token, reporting success as a bool.
 */
using GalmeFen.Models;
using LorraLix.Models;

namespace GalmeFen.Projects
{
    public interface IProjectRemoveProcessor
    {
        bool Remove(string projectUserToken, Settings settings);
        Task<bool> RemoveAsync(string projectUserToken, Settings settings);
    }
}
