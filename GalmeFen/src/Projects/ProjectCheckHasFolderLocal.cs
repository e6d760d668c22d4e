using System;
using System.Data;

using GalmeFen.Helper;
using LorraLix.DataAccess;

namespace GalmeFen.Projects
{
    #region Interface
    /// <summary>
    /// Defines the contract for checking if a project has a local folder.
    /// </summary>
    internal interface IProjectCheckHasFolderLocal
    {
        /// <summary>
        /// Determines whether a project has a local folder stored on the system.
        /// </summary>
        /// <param name="projectUserToken">The user token of the project to check.</param>
        /// <returns>True if the project has a local folder; otherwise, false.</returns>
        bool HasLocalFolder(Guid projectUserToken);

        /// <summary>
        /// Asynchronously determines whether a project has a local folder stored on the system.
        /// </summary>
        /// <param name="projectUserToken">The user token of the project to check.</param>
        /// <returns>A task that represents the asynchronous operation, returning true if the project has a local folder; otherwise, false.</returns>
        System.Threading.Tasks.Task<bool> HasLocalFolderAsync(Guid projectUserToken);
    }
    #endregion

    /// <summary>
    /// Class to determine if a project has a local folder based on its user token.
    /// </summary>
    internal class ProjectCheckHasFolderLocal : IProjectCheckHasFolderLocal
    {
        /// <summary>
        /// The data accessor used to interact with the local data storage.
        /// </summary>
        private readonly IDataAccessor _dataAccessor;

        /// <summary>
        /// Constructor to initialize the project checking class.
        /// </summary>
        /// <param name="_dataAccessor">The data accessor for database interactions.</param>
        public ProjectCheckHasFolderLocal(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Determines if the specified project has a local folder.
        /// </summary>
        /// <param name="projectUserToken">The token of the project to check.</param>
        /// <returns>True if the project has a local folder; otherwise, false.</returns>
        public bool HasLocalFolder(Guid projectUserToken)
        {
            // Any exception from building the request or from the data accessor reaches the caller
            // unchanged; a missing folder returns false and does not throw.
            try
            {
                // The token is matched in upper case, so stored ProjectUserToken values must be
                // upper case for a row to be found.
                DataRequest request = GetFolderPath(projectUserToken);

                DataSet data = _dataAccessor.Retrieve(request);

                // One or more rows means a folder is recorded; rows with a null LocalRootFolder
                // are already filtered out by the query, so an empty path string still counts as
                // present.
                if (data.Tables.Count > 0 && data.Tables[0].Rows.Count >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Asynchronously determines if the specified project has a local folder.
        /// </summary>
        /// <param name="projectUserToken">The token of the project to check.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains true if the project has a local folder; otherwise, false.</returns>
        public async System.Threading.Tasks.Task<bool> HasLocalFolderAsync(Guid projectUserToken)
        {
            // The async version shares the query with HasLocalFolder, so the two always agree on
            // what counts as having a folder.
            try
            {
                DataRequest request = GetFolderPath(projectUserToken);

                DataSet data = await _dataAccessor.RetrieveAsync(request);

                // A result with no tables and a table with no rows both mean "no folder"; neither
                // is treated as an error.
                if (data.Tables.Count > 0 && data.Tables[0].Rows.Count >= 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Constructs a data request to retrieve the local folder path for the specified project.
        /// </summary>
        /// <param name="projectUserToken">The token of the project to retrieve the local folder for.</param>
        /// <returns>A DataRequest object for the folder path query.</returns>
        private DataRequest GetFolderPath(Guid projectUserToken)
        {
            try
            {
                // The IS NOT NULL filter makes a project registered without a local root count as
                // having no folder, even though its row exists.
                string statement = @"
                    SELECT
                        LocalRootFolder
                    FROM
                        zp_Projects
                    WHERE
                        ProjectUserToken = $projectUserToken
                        AND LocalRootFolder IS NOT NULL
                    ;";

                List<DataParameter>? parameters =
                [
                    new()
                    {
                        Key = "$projectUserToken",
                        Value = projectUserToken.ToString().ToUpper()
                    },
                ];

                DataRequest request = new(statement, parameters);

                return request;
            }
            catch
            {
                throw;
            }
        }
    }
}
