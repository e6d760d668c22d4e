/*
 * Contract for asking whether a full check is active for a project.
 */
namespace GalmeFen.Storage
{
    public interface IFullCheckStatusLocal
    {
        bool IsActive(string projectUserToken);
        Task<bool> IsActiveAsync(string projectUserToken);
    }
}
