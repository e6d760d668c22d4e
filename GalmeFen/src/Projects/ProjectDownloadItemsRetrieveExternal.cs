using System.Data;

using GalmeFen.Models;
using LorraLix.DataAccess;
using LorraLix.DataProcessing;
using LorraLix.ExternalAccess;
using LorraLix.Models;

namespace GalmeFen.Projects
{
    #region Interface
    /// <summary>
    /// Defines a contract for retrieving download item data from an external source.
    /// </summary>
    /// <remarks>Implementations of this interface provide mechanisms to asynchronously fetch and process
    /// information about downloadable items, which can then be used to initiate or track downloads. This interface is
    /// intended for use cases where download item retrieval is decoupled from download execution, enabling more modular
    /// and testable application design.</remarks>
    public interface IProjectDownloadItemsRetrieveExternal
    {
        /// <summary>
        /// Asynchronously retrieves download items for download based on the specified project and settings.
        /// </summary>
        /// <param name="project">The project for which transfer items are to be retrieved. Cannot be null.</param>
        /// <param name="settings">The settings that control how project transfer items are retrieved. Cannot be null.</param>
        /// <returns>A task that represents the asynchronous retrieve check operation.</returns>
        Task RetrieveAsync(ProjectModel project, Settings settings);
    }
    #endregion

    /// <summary>
    /// Provides functionality for retrieving and managing download items related to external projects.
    /// </summary>
    /// <remarks>ProjectDownloadItemsRetrieveExternal coordinates the process of fetching download items from
    /// an external source, converting them to a standardized format, and storing them locally. It ensures that only new
    /// download items are processed and updates project records accordingly. This class is intended for scenarios where
    /// external project content needs to be synchronized and tracked within the application environment.</remarks>
    internal class ProjectDownloadItemsRetrieveExternal : IProjectDownloadItemsRetrieveExternal
    {
        /// <summary>
        /// Gets or sets the external accessor used to retrieve webservice responses.
        /// </summary>
        private IExternalAccessor _externalAccessor;
        /// <summary>
        /// Gets or sets the converter used to transform strings to `DataSet` objects.
        /// </summary>
        private IStringToDataSet _stringToDataSet;
        /// <summary>
        /// Gets or sets the data accessor used to read from and write to the application's local database.
        /// </summary>
        private IDataAccessor _dataAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectDownloadItemsRetrieveExternal"/> class.
        /// </summary>
        /// <param name="_externalAccessor">The external accessor used to retrieve webservice responses.</param>
        /// <param name="_stringToDataSet">The converter used to transform strings to `DataSet` objects.</param>
        /// <param name="_dataAccessor">The data accessor used to read from and write to the application's local database.</param>
        public ProjectDownloadItemsRetrieveExternal(IExternalAccessor _externalAccessor, IStringToDataSet _stringToDataSet, IDataAccessor _dataAccessor)
        {
            this._externalAccessor = _externalAccessor;
            this._stringToDataSet = _stringToDataSet;
            this._dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Asynchronously retrieves download item data from an external source and stores it locally if new
        /// information is available.
        /// </summary>
        /// <param name="project">The project for which download items are being retrieved. Cannot be null.</param>
        /// <param name="settings">The settings that control retrieval behavior and specify the external data source to use. Cannot be null.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public async Task RetrieveAsync(ProjectModel project, Settings settings)
        {
            try
            {
                // Go get the data from the external source
                DataSet? data = await GetDataExternallyAsync(project, settings);

                // Null means the response had no tables; nothing is stored and the project's token
                // stays as it was.
                if (data == null)
                {
                    return;
                }

                // Fetching and storing are separate steps, so a failed fetch never clears the
                // locally stored item list.
                await StoreDataLocally(project, data);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieves project download item data from an external source asynchronously.
        /// </summary>
        /// <param name="project">The project for which to retrieve download item data. This includes identifiers required for the request.</param>
        /// <param name="settings">The settings that control retrieve operations.</param>
        /// <returns>A DataSet containing download item information for the specified project. The DataSet will be null if no data is available.</returns>
        private async Task<DataSet?> GetDataExternallyAsync(ProjectModel project, Settings settings)
        {
            try
            {
                // Go get access to external source
                Dictionary<string, string> request = new()
                {
                    { "versionToken", settings.VersionToken },
                    { "deviceToken", settings.DeviceToken },
                    { "projectUserToken", project.ProjectUserToken },
                    { "syncAvailableToken", project.DownloadItemToken }
                };
                string response = await _externalAccessor.MakeRequestAsync("RequestDownloadList", request, settings.WebserviceConnection);
                // The whole response string is converted; the first table's first cell is later
                // read as the list token.
                DataSet data = _stringToDataSet.Convert(response);

                // A conversion that yields no tables is treated as "nothing to store", not as an
                // error.
                if (data == null || data.Tables.Count == 0)
                {
                    return null;
                }

                return data;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Stores the specified download item data in the local database for the given project.
        /// </summary>
        /// <param name="project">The project to associate with the stored download item data. Cannot be null.</param>
        /// <param name="data">A DataSet containing the download item information to be stored locally. The first column of the first table must hold the download item token.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        private async Task StoreDataLocally(ProjectModel project, DataSet data)
        {
            try
            {
                // Get the downloadItemToken from the data
                string? downloadItemToken = data.Tables[0].Rows[0][0].ToString();

                // Go check is new data
                if (downloadItemToken == null || downloadItemToken == project.DownloadItemToken)
                {
                    return;
                }

                List<DataRequest> requests = [];

                // Clear Project Download_Items table
                string statement = @"                               
                    DELETE
                    FROM
                        zp_Projects_Download_Items
                    WHERE
                        ProjectID IN
                            (
                                SELECT
                                    ProjectID
                                FROM
                                    zp_Projects
                                WHERE
                                    ProjectUserToken = $projectUserToken
                            )
                    ;";

                List<DataParameter> parameters =
                [
                    new()
                    {
                        Key = "$projectUserToken",
                        Value = project.ProjectUserToken
                    }
                ];
                requests.Add(new DataRequest(statement, parameters));

                // Update statement for repeated saves
                statement = @"
                    INSERT INTO zp_Projects_Download_Items (ProjectID, ItemType, Location, Status, Size, LastModified)
                    SELECT
                        ProjectID,
                        $itemType,
                        $location,
                        $status,
                        $size,
                        $lastModified
                    FROM
                        zp_Projects
                    WHERE
                        ProjectUserToken = $projectUserToken
                    ;";

                // Go process folders
                foreach (DataTable table in data.Tables)
                {
                    // Folders
                    if (table.Columns.Contains("FolderPath"))
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            // A DBNull cell prints as an empty string, so these null checks skip
                            // nothing in practice, and empty values are stored.
                            string? folderPath = row["FolderPath"].ToString();

                            if (folderPath == null)
                            {
                                continue;
                            }

                            string? status = row["Status"].ToString();

                            if (status == null)
                            {
                                continue;
                            }

                            string? size = row["FolderSize"].ToString();

                            if (size == null)
                            {
                                continue;
                            }

                            string? modifyDate = row["ModifyDate"].ToString();

                            if (modifyDate == null)
                            {
                                continue;
                            }

                            List<DataParameter> insertParameters =
                            [
                                new()
                                {
                                    Key = "$projectUserToken",
                                    Value = project.ProjectUserToken
                                },
                                new()
                                {
                                    Key = "$itemType",
                                    Value = "Folder"
                                },
                                new()
                                {
                                    Key = "$location",
                                    Value = folderPath
                                },
                                new()
                                {
                                    Key = "$status",
                                    Value = status
                                },
                                new()
                                {
                                    Key = "$size",
                                    Value = size
                                },
                                new()
                                {
                                    Key = "$lastModified",
                                    Value = modifyDate
                                }
                            ];
                            requests.Add(new DataRequest(statement, insertParameters));
                        }

                        // This skips the file check, so a table with both FolderPath and FilePath
                        // columns is stored as folders only.
                        continue;
                    }

                    // Files
                    if (table.Columns.Contains("FilePath"))
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            string? filePath = row["FilePath"].ToString();

                            if (filePath == null)
                            {
                                continue;
                            }

                            string? status = row["Status"].ToString();

                            if (status == null)
                            {
                                continue;
                            }

                            string? size = row["FileSize"].ToString();

                            if (size == null)
                            {
                                continue;
                            }

                            string? modifyDate = row["ModifyDate"].ToString();

                            if (modifyDate == null)
                            {
                                continue;
                            }

                            List<DataParameter> insertParameters =
                            [
                                new()
                                {
                                    Key = "$projectUserToken",
                                    Value = project.ProjectUserToken
                                },
                                new()
                                {
                                    Key = "$itemType",
                                    Value = "File"
                                },
                                new()
                                {
                                    Key = "$location",
                                    Value = filePath
                                },
                                new()
                                {
                                    Key = "$status",
                                    Value = status
                                },
                                new()
                                {
                                    Key = "$size",
                                    Value = size
                                },
                                new()
                                {
                                    Key = "$lastModified",
                                    Value = modifyDate
                                }
                            ];
                            requests.Add(new DataRequest(statement, insertParameters));
                        }
                    }
                }

                // Update statement for repeated saves
                statement = @"
                    UPDATE
                        zp_Projects
                    SET
                        LastItemDownloadToken = $itemDownloadToken
                    WHERE
                        ProjectUserToken = $projectUserToken
                    ;";

                List<DataParameter> lastItemParameters =
                [
                    new()
                    {
                        Key = "$projectUserToken",
                        Value = project.ProjectUserToken
                    },
                    new()
                    {
                        Key = "$itemDownloadToken",
                        Value = downloadItemToken
                    }
                ];
                requests.Add(new DataRequest(statement, lastItemParameters));

                // Go save data locally
                await _dataAccessor.ExecuteAsync(requests);

                // Go save the latest upload token in the project
                project.DownloadItemToken = downloadItemToken;
            }
            catch
            {
                throw;
            }
        }
    }
}
