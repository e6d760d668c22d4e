/*
 * Contract for reading transfer data and project data, either for every project or for one token.
 */
using GalmeFen.Models;

namespace GalmeFen.Transfers
{
    public interface IProjectTransfer
    {
        /// <summary>
        /// The token defaults to null, which is the call made when no single project is requested.
        /// </summary>
        ICollection<ProjectTransferModel> GetTransferData(string? projectUserToken = null);

        Task<ICollection<ProjectTransferModel>> GetTransferDataAsync(string? projectUserToken = null);

        ICollection<ProjectTransferModel> GetProjectData();

        Task<ICollection<ProjectTransferModel>> GetProjectDataAsync();

        ProjectTransferModel GetProjectData(string projectUserToken);

        Task<ProjectTransferModel> GetProjectDataAsync(string projectUserToken);
    }
}
