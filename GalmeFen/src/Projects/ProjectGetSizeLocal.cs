using System;
using System.Data;

using GalmeFen.Models;
using LorraLix.DataAccess;

namespace GalmeFen.Projects
{
    #region Interface
    /// <summary>
    /// Defines a contract for retrieving information about the size of a project's contents locally.
    /// </summary>
    /// <remarks>Implementations of this interface provide a mechanism to query the total number of
    /// folders, the number of files, and the total storage consumed by the specified project. This can be useful for
    /// reporting project statistics, managing storage quotas, or displaying summary information about project content.
    /// Thread safety and performance characteristics depend on the implementing class.</remarks>
    public interface IProjectGetSizeLocal
    {
        /// <summary>
        /// Retrieves information about the size of the specified project, including folder count, file count, and file
        /// size.
        /// </summary>
        /// <param name="projectUserToken">The unique user token that identifies the project to retrieve size information for.</param>
        /// <returns>A ProjectSizeModel containing the folder count, file count, and file size for the specified project.</returns>
        ProjectSizeModel GetProjectSize(string projectUserToken);

        /// <summary>
        /// Asynchronously retrieves information about the size of the specified project, including folder count, file
        /// count, and file size.
        /// </summary>
        /// <param name="projectUserToken">The unique user token that identifies the project to retrieve size information for.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains a ProjectSizeModel with size
        /// details for the specified project.</returns>
        Task<ProjectSizeModel> GetProjectSizeAsync(string projectUserToken);
    }
    #endregion

    /// <summary>
    /// Class to retrieve the size information of a project from a local source.
    /// </summary>
    internal class ProjectGetSizeLocal : IProjectGetSizeLocal
    {
        /// <summary>
        /// Gets the data accessor used to initiate database calls
        /// </summary>
        private readonly IDataAccessor _dataAccessor;

        /// <summary>
        /// Initialize the class
        /// </summary>
        /// <param name="_dataAccessor">The data accessor used to retrieve local data.</param>
        public ProjectGetSizeLocal(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Retrieves information about the size of the specified project, including folder count, file count, and file
        /// size.
        /// </summary>
        /// <param name="projectUserToken">The unique user token that identifies the project whose size information is being requested. This value cannot
        /// be null or empty.</param>
        /// <returns>A ProjectSizeModel containing the folder count, file count, and total file size for the specified project.</returns>
        public ProjectSizeModel GetProjectSize(string projectUserToken)
        {
            try
            {
                DataRequest prefolderValues = GetFolderSizeData(projectUserToken);
                DataRequest prefileValues = GetFileSizeData(projectUserToken);

                // The two queries run one after the other with no transaction, so counts may shift
                // if files change between them.
                DataSet folderSizeData = _dataAccessor.Retrieve(prefolderValues);
                DataSet filesSizeData = _dataAccessor.Retrieve(prefileValues);

                // Missing or unparseable data gives a zero model instead of throwing.
                ProjectSizeModel modelData = ProcessProjectSize(folderSizeData, filesSizeData);

                return modelData;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Retrieves information about the size of the specified project, including folder count, file count, and file
        /// size.
        /// </summary>
        /// <param name="projectUserToken">The unique user token that identifies the project whose size information is being requested. This value cannot
        /// be null or empty.</param>
        /// <returns>A ProjectSizeModel containing the folder count, file count, and total file size for the specified project.</returns>
        public async Task<ProjectSizeModel> GetProjectSizeAsync(string projectUserToken)
        {
            try
            {
                DataRequest prefolderValues = GetFolderSizeData(projectUserToken);
                DataRequest prefileValues = GetFileSizeData(projectUserToken);

                // The folder and file queries are awaited in turn, not run in parallel.
                DataSet folderSizeData = await _dataAccessor.RetrieveAsync(prefolderValues);
                DataSet filesSizeData = await _dataAccessor.RetrieveAsync(prefileValues);

                ProjectSizeModel modelData = ProcessProjectSize(folderSizeData, filesSizeData);

                return modelData;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Generates a data request to retrieve the folder count for the specified project, excluding the root folder.
        /// </summary>
        /// <param name="projectUserToken">The unique user token identifying the project for which to retrieve folder size data. Cannot be null or
        /// empty.</param>
        /// <returns>A DataRequest object configured to query the total number of non-root folders associated with the specified
        /// project.</returns>
        private DataRequest GetFolderSizeData(string projectUserToken)
        {
            try
            {
                string statement = @"
                    SELECT 
                        COUNT(folders.FolderID) FolderCount
                    FROM 
                        zp_Projects AS projects
                        INNER JOIN zp_Projects_Folders AS folders
                            ON projects.ProjectID = folders.ProjectID
                    WHERE 
                        projects.ProjectUserToken = $projectUserToken
                        AND NOT
                            (
                                folders.FolderPath = ''
                                AND folders.FolderName = ''
                            )
                        AND folders.Status <> 'Deleted'
                    ;";

                List<DataParameter> parameters =
                [
                    new()
                    {
                        Key = "$projectUserToken",
                        Value = projectUserToken.ToString().ToUpper()
                    }
                ];

                DataRequest preSizeValues = new(statement, parameters);

                return preSizeValues;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Generates a data request to retrieve the total file count and file size for the specified project.
        /// </summary>
        /// <param name="projectUserToken">The unique user token identifying the project for which to retrieve file size information. Cannot be null or
        /// empty.</param>
        /// <returns>A DataRequest object configured to returm the total number of files and the cumulative file size associated with
        /// the project identified by the provided user token.</returns>
        private DataRequest GetFileSizeData(string projectUserToken)
        {
            try
            {
                List<DataParameter> parameters;

                string statement = @"
                    SELECT 
                        COUNT(distinct files.FileID) Filecount,
                        IFNULL(SUM(files.FileSize), 0) FileSize
                    FROM 
                        zp_Projects AS projects
                        INNER JOIN zp_Projects_Files AS files
                            ON projects.ProjectID = files.ProjectID
                    WHERE 
                        projects.ProjectUserToken = $projectUserToken
                        AND files.Status <> 'Deleted'
                    ;";

                parameters =
                [
                    new ()
                    {
                        Key = "$projectUserToken",
                        Value = projectUserToken.ToString().ToUpper()
                    }
                ];

                DataRequest preSizeValues = new(statement, parameters);

                return preSizeValues;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Converts folder and file size data from the underlying data sets into a structured project size model.
        /// </summary>
        /// <remarks>If either input data set is missing required rows or contains invalid values, the
        /// method returns a default or empty ProjectSizeModel. This method is typically used to instantiate a project
        /// size model from storage service responses.</remarks>
        /// <param name="folderSizeData">The data set containing folder size information, including the folder count. Must include at least one row
        /// with a valid FolderCount value.</param>
        /// <param name="fileSizeData">The data set containing file size information, including the file count and total file size. Must include
        /// at least one row with valid FileCount and FileSize values.</param>
        /// <returns>A ProjectSizeModel representing the aggregated folder count, file count, and total file size. Returns a model
        /// with all values set to zero if the input data is invalid or missing.</returns>
        private ProjectSizeModel ProcessProjectSize(DataSet folderSizeData, DataSet fileSizeData)
        {
            try
            {
                // If either query returns no row, all three values are reported as zero rather
                // than a partial result.
                if (
                    folderSizeData == null || folderSizeData.Tables.Count == 0 || folderSizeData.Tables[0].Rows.Count == 0 ||
                    fileSizeData == null || fileSizeData.Tables.Count == 0 || fileSizeData.Tables[0].Rows.Count == 0
                    )
                {
                    return new(0, 0, 0);
                }

                if (!long.TryParse(folderSizeData.Tables[0].Rows[0]["FolderCount"].ToString(), out long folderCount))
                {
                    return new(0, 0, 0);
                }

                // The column is named "Filecount" in the query, so this lookup must keep that
                // exact spelling.
                if (!long.TryParse(fileSizeData.Tables[0].Rows[0]["Filecount"].ToString(), out long fileCount))
                {
                    return new(0, 0, 0);
                }

                if (!long.TryParse(fileSizeData.Tables[0].Rows[0]["FileSize"].ToString(), out long fileSize))
                {
                    return new(0, 0, 0);
                }

                // Example: 3 folders, 10 files totalling 2048 bytes gives (3, 10, 2048).
                return new(folderCount, fileCount, fileSize);
            }
            catch
            {
                throw;
            }
        }
    }
}
