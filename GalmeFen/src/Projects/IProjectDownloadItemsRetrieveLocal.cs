/*
 * Contract for reading a project's pending download items locally.
 */
using GalmeFen.Models;

namespace GalmeFen.Projects
{
    public interface IProjectDownloadItemsRetrieveLocal
    {
        Task<List<ProjectTransferItemModel>> RetrieveAsync(ProjectModel project);
    }
}
