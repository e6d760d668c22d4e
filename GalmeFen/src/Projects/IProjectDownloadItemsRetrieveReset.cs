/*
 * Contract for resetting a project's download retrieval token.
 */
using GalmeFen.Models;

namespace GalmeFen.Projects
{
    public interface IProjectDownloadItemsRetrieveReset
    {
        Task ResetTokenAsync(ProjectModel project);
    }
}
