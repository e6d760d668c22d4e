/*
 * Contract for removing a project's local records by token.
 */
namespace GalmeFen.Projects
{
    internal interface IProjectRemoveLocal
    {
        void Remove(string projectUserToken);
        Task RemoveAsync(string projectUserToken);
    }
}
