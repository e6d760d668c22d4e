/*
 * Unlinks a project on the remote service and, only when that succeeds, marks it removed in the
 * local database.
 */
using System.Threading.Tasks;
using LorraLix.Models;


namespace GalmeFen.Projects;

internal class ProjectRemoveProcessor : IProjectRemoveProcessor
{
    private readonly IProjectRemoveExternal removeExternal;
    private readonly IProjectRemoveLocal removeLocal;

    public ProjectRemoveProcessor(
        IProjectRemoveExternal _removeExternal,
        IProjectRemoveLocal _removeLocal
    ) {
        this.removeExternal = _removeExternal;
        this.removeLocal = _removeLocal;
    }


    /// <summary>
    /// If the service answers false, the method returns false and leaves the local row untouched.
    /// Exceptions from either step propagate; one from the local step arrives after the remote
    /// unlink has already happened.
    /// </summary>
    public bool Remove(
        string projectUserToken,
        Settings settings
    ) {
        try {
            if(this.removeExternal.Remove(
                projectUserToken,
                settings
            ) == false) {
                return false;
            }

            this.removeLocal.Remove(
                projectUserToken
            );

            return true;

        } catch {
            throw;
        }
    }

    /// <summary>
    /// Keeps the same order as Remove, awaiting each step.
    /// </summary>
    public async Task<bool> RemoveAsync(
        string projectUserToken,
        Settings settings
    ) {
        try {
            if((await this.removeExternal.RemoveAsync(
                projectUserToken,
                settings
            )) == false) {
                return false;
            }

            await this.removeLocal.RemoveAsync(
                projectUserToken
            );

            return true;

        } catch {
            throw;
        }
    }
}
