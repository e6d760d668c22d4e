/*
 * Contract for fetching a project's download items from the external service.
 */
using GalmeFen.Models;
using LorraLix.Models;

namespace GalmeFen.Projects
{
    public interface IProjectDownloadItemsRetrieveExternal
    {
        Task RetrieveAsync(ProjectModel project, Settings settings);
    }

}
