using GalmeFen.Models;
using LorraLix.DataAccess;

namespace GalmeFen.Projects
{
    #region Interface
    /// <summary>
    /// Defines a contract for resetting the download item retrieve token associated with a project.
    /// </summary>
    /// <remarks>Implementations of this interface are used to manage and reset download item tokens for
    /// projects, typically before initiating new retrieval operations. The method is asynchronous and may be called
    /// multiple times during the lifetime of a project to ensure retrieval of the most current data.</remarks>
    public interface IProjectDownloadItemsRetrieveReset
    {
        /// <summary>
        /// Asynchronously resets the retrieve token for the specified project.
        /// </summary>
        /// <param name="project">The project for which to reset the download item token. Cannot be null.</param>
        /// <returns>A task that represents the asynchronous reset operation.</returns>
        Task ResetTokenAsync(ProjectModel project);
    }
    #endregion

    /// <summary>
    /// Provides methods to reset the token used when retrieving download items for projects from a local data source.
    /// </summary>
    internal class ProjectDownloadItemsRetrieveReset : IProjectDownloadItemsRetrieveReset
    {
        /// <summary>
        /// Gets or sets the data accessor used to read from and write to the application's local database.
        /// </summary>
        private IDataAccessor _dataAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectDownloadItemsRetrieveReset"/> class.
        /// </summary>
        /// <param name="_dataAccessor">The data accessor used to read from and write to the application's local database.</param>
        public ProjectDownloadItemsRetrieveReset(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Asynchronously resets the download item retrieve token for the specified project in the local database.
        /// </summary>
        /// <param name="project">The project for which the retrieve token download item token should be reset. Cannot be null.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task ResetTokenAsync(ProjectModel project)
        {
            // Statement to update the sync token
            string statement = @"
                UPDATE
                    zp_Projects
                SET
                    LastItemDownloadToken = '00000000-0000-0000-0000-000000000000'
                WHERE
                    ProjectUserToken = $projectUserToken
                ;";

            // Only the database is changed; project.DownloadItemToken in memory keeps its old
            // value, so a retrieve that reads from this instance still sends the old token.
            List<DataParameter> parameters =
            [
                new()
                {
                    Key = "$projectUserToken",
                    Value = project.ProjectUserToken
                }
            ];

            DataRequest tokenInvalidation = new(statement, parameters);

            // A single-item batch is built so the same ExecuteAsync list call can be used.
            List<DataRequest> requests = [tokenInvalidation];

            // Go save data locally
            await _dataAccessor.ExecuteAsync(requests);
        }
    }
}
