/*
 * Contract for storing an exclusion entry for a project and platform.
 */
namespace GalmeFen.Storage
{
    public interface IStorageExclusionsLocal
    {
        void SetExclude(string projectUserToken, string exclude, string platform);
        Task SetExcludeAsync(string projectUserToken, string exclude, string platform);
    }
}
