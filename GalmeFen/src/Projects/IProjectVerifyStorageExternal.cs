/*
 * Contract for asking the external service whether a project has the space it needs. It takes the
 * bytes required, the login token and the user count.
 */
using GalmeFen.Models;
using LorraLix.Models;

namespace GalmeFen.Projects
{
    public interface IProjectVerifyStorageExternal
    {
        StorageModel Required(string projectUserToken, long spaceRequired, string loginToken, long userCount, Settings settings);
        Task<StorageModel> RequiredAsync(string projectUserToken, long spaceRequired, string loginToken, long userCount, Settings settings);
    }
}
