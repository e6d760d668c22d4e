/*
 * Contract for gathering a project's pending upload items.
 */
using GalmeFen.Models;

namespace GalmeFen.Projects
{
    public interface IProjectUploadItemsRetrieve
    {
        Task<List<ProjectTransferItemModel>> RetrieveAsync(ProjectModel project);
    }
}
