using System.Data;

using GalmeFen.Models;
using LorraLix.DataAccess;

namespace GalmeFen.Projects
{
    #region Interface
    /// <summary>
    /// Defines methods for retrieving download item data from a local source.
    /// </summary>
    /// <remarks>Implementations of this interface provide mechanisms to fetch project download item
    /// information from local storage, which can be used to initiate or report on file download operations within a
    /// project context. Asynchronous methods are provided to support responsive user interfaces and background
    /// processing scenarios.</remarks>
    public interface IProjectDownloadItemsRetrieveLocal
    {
        /// <summary>
        /// Asynchronously retrieves a list of download item data based on the specified project.
        /// </summary>
        /// <param name="project">The project for which to retrieve download item data. Cannot be null.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of ProjectTransferItemModel objects representing the download items for the specified project.</returns>
        public Task<List<ProjectTransferItemModel>> RetrieveAsync(ProjectModel project);
    }
    #endregion

    /// <summary>
    /// Provides methods to retrieve download item information for projects from a local data source.
    /// </summary>
    internal class ProjectDownloadItemsRetrieveLocal : IProjectDownloadItemsRetrieveLocal
    {
        /// <summary>
        /// Gets or sets the data accessor used to read from and write to the application's local database.
        /// </summary>
        private IDataAccessor _dataAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectDownloadItemsRetrieveLocal"/> class.
        /// </summary>
        /// <param name="_dataAccessor">The data accessor used to read from and write to the application's local database.</param>
        public ProjectDownloadItemsRetrieveLocal(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Asynchronously retrieves a list of download item data for the specified project from the local database.
        /// </summary>
        /// <param name="project">The project for which to retrieve download item data. Cannot be null.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a list of
        /// ProjectTransferItemModel objects representing the download items associated with the project. The list will
        /// be empty if no download items are found.</returns>
        public async Task<List<ProjectTransferItemModel>> RetrieveAsync(ProjectModel project)
        {
            try
            {
                // Statement for downloads items to be downloaded
                string statement = @"
                    SELECT
                        items.ItemType,
                        items.Location,
                        items.Status,
                        items.Size,
                        items.LastModified
                    FROM
                        zp_Projects AS projects
                        INNER JOIN zp_Projects_Download_Items AS items
                            ON items.ProjectID = projects.ProjectID
                    WHERE
                        projects.ProjectUSerToken = $projectUserToken
                    ;";

                List<DataParameter> parameters =
                [
                    new()
                    {
                        Key = "$projectUserToken",
                        Value = project.ProjectUserToken
                    }
                ];

                DataSet data = await _dataAccessor.RetrieveAsync(request: new DataRequest(statement, parameters));

                // A result with no tables gives an empty list rather than null.
                if (data == null || data.Tables.Count == 0)
                {
                    return [];
                }

                List<ProjectTransferItemModel> models = [];

                foreach (System.Data.DataRow? row in data.Tables[0].Rows)
                {
                    string? type = row["ItemType"].ToString();

                    if (type == null)
                    {
                        continue;
                    }

                    string? filePath = row["Location"].ToString();

                    if (filePath == null)
                    {
                        continue;
                    }

                    string? status = row["Status"].ToString();

                    if (status == null)
                    {
                        continue;
                    }

                    string? fileSize = row["Size"].ToString();

                    // A size that is not a whole number, including an empty string, drops the row
                    // rather than failing the call.
                    if (fileSize == null ||
                        !long.TryParse(fileSize, out long size))
                    {
                        continue;
                    }

                    string? modifyDate = row["LastModified"].ToString();

                    if (modifyDate == null)
                    {
                        continue;
                    }

                    // LastModified is passed on as the raw text that was stored; it is never
                    // parsed as a date.
                    models.Add(new(type, filePath, status, size, modifyDate));
                }

                return models;
            }
            catch
            {
                throw;
            }
        }
    }
}
