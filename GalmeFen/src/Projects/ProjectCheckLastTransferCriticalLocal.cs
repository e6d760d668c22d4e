using System;
using System.Data;

using GalmeFen.Models;
using LorraLix.DataAccess;

namespace GalmeFen.Projects
{
    #region Interface
    /// <summary>
    /// The critical check takes the token as a string and passes it unchanged, unlike the folder
    /// check, which upper-cases a Guid.
    /// </summary>
    public interface IProjectCheckLastTransferCriticalLocal
    {
        /// <summary>
        /// Retrieves the critical error status of the last file transfer for the specified project.
        /// </summary>
        /// <param name="projectUserToken">The user token of the project to check.</param>
        /// <returns>A <see cref="ProjectCriticalErrorModel"/> indicating whether the last transfer contained a critical error.</returns>
        ProjectCriticalErrorModel LastTransferCriticalData(string projectUserToken);

        /// <summary>
        /// Asynchronously retrieves the critical error status of the last file transfer for the specified project.
        /// </summary>
        /// <param name="projectUserToken">The user token of the project to check.</param>
        /// <returns>
        /// A <see cref="Task{ProjectCriticalErrorModel}"/> representing the asynchronous operation.
        /// The result contains a <see cref="ProjectCriticalErrorModel"/> indicating whether the last transfer contained a critical error.
        /// </returns>
        Task<ProjectCriticalErrorModel> LastTransferCriticalDataAsync(string projectUserToken);
    }
    #endregion

    /// <summary>
    /// Retrieves the critical error status of the last transfer for a given project.
    /// </summary>
    internal class ProjectCheckLastTransferCriticalLocal : IProjectCheckLastTransferCriticalLocal
    {
        /// <summary>
        /// Gets or sets the <see cref="IDataAccessor"/> instance used for database access operations.
        /// </summary>
        private readonly IDataAccessor _dataAccessor;
        /// <summary>
        /// Gets or sets the critical error model used to indicate the presence of a critical error
        /// during project processing.
        /// </summary>
        /// <remarks>This property encapsulates information about critical errors, including their
        /// severity and context. It is typically used to track and report on the status of operations involving
        /// project ownership.</remarks>
        private readonly ProjectCriticalErrorModel _failCriticalErrorModel;

        /// <summary>
        /// Initializes a new instance of the ProjectCheckLastTransferCriticalLocal class with the specified data
        /// accessor.
        /// </summary>
        /// <remarks>This constructor also initializes the critical error model to a default state
        /// indicating no error, not critical, and zero
        /// failures.</remarks>
        /// <param name="_dataAccessor">The data accessor used to retrieve project data. Cannot be null.</param>
        public ProjectCheckLastTransferCriticalLocal(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
            // One shared instance is returned for every "no data" or unreadable case: not
            // critical, not an upload, zero size.
            this._failCriticalErrorModel = new(false, false, 0);
        }

        /// <summary>
        /// Retrieves the critical error data for the most recent transfer associated with the specified project user
        /// token.
        /// </summary>
        /// <remarks>The method queries the underlying data source for transfer data associated with the
        /// specified project user token. If no transfer data is found, a default error model is returned. This method
        /// is typically used to determine the criticality of the last transfer operation for a given user.</remarks>
        /// <param name="projectUserToken">The unique token identifying the project user whose last transfer data is to be retrieved. Cannot be null.</param>
        /// <returns>A ProjectCriticalErrorModel containing information about critical errors associated with the user's most
        /// recent transfer. Returns a default model if no transfer data is available.</returns>
        public ProjectCriticalErrorModel LastTransferCriticalData(string projectUserToken)
        {
            DataSet transferData = _dataAccessor.Retrieve(GetCriticalErrorCheckRequest(projectUserToken));

            // No row means the project has no recorded transfer, or the token did not match;
            // either way the default model is returned rather than null.
            if (transferData == null || transferData.Tables.Count == 0 || transferData.Tables[0].Rows.Count == 0)
            {
                return _failCriticalErrorModel;
            }

            ProjectCriticalErrorModel lastTransferData = DataToCriticalErrorModel(transferData);

            return lastTransferData;
        }

        /// <summary>
        /// Asynchronously retrieves the critical error data for the most recent transfer associated with the
        /// specified project user token.
        /// </summary>
        /// <remarks>If no transfer data is available for the specified project user token, the returned
        /// ProjectCriticalErrorModel represents a default or empty error state.</remarks>
        /// <param name="projectUserToken">The unique token identifying the project user for whom to retrieve the latest critical error data. Cannot be
        /// null.</param>
        /// <returns>A Task that represents the asynchronous operation. The task result contains a
        /// ProjectCriticalErrorModel with details about critical errors associated with the user's most recent transfer
        /// operation.</returns>
        public async Task<ProjectCriticalErrorModel> LastTransferCriticalDataAsync(string projectUserToken)
        {
            DataSet transferData = await _dataAccessor.RetrieveAsync(GetCriticalErrorCheckRequest(projectUserToken));

            // Same empty-result rule as the synchronous method, so callers see the same default
            // whichever path they use.
            if (transferData == null || transferData.Tables.Count == 0 || transferData.Tables[0].Rows.Count == 0)
            {
                return _failCriticalErrorModel;
            }

            ProjectCriticalErrorModel lastTransferData = DataToCriticalErrorModel(transferData);

            return lastTransferData;
        }

        /// <summary>
        /// Generates a data request to check for critical errors associated with the most recent project transfer for
        /// the specified user token.
        /// </summary>
        /// <remarks>This method is typically used as part of error monitoring or diagnostics workflows to
        /// retrieve the latest transfer status for a given project. The returned data request can be executed to
        /// determine if any critical errors occurred during the most recent transfer.</remarks>
        /// <param name="projectUserToken">The unique token identifying the project user for whom to retrieve the last transfer critical error data.</param>
        /// <returns>A DataRequest object configured to check for critical errors related to the last project transfer for the
        /// specified user token.</returns>
        private DataRequest GetCriticalErrorCheckRequest(string projectUserToken)
        {
            // The inner join drops projects that have never transferred, and LIMIT 1 with
            // ModifyDate DESC keeps only the latest transfer. The left join with IFNULL makes an
            // unknown or missing error code count as not critical (0).
            string statement = @"
                SELECT
                    IFNULL(errorCodes.IsCritical, 0) AS IsCritical,
                    transfers.TransferType,
                    transfers.TransferSize
                FROM
                    zp_Projects AS project
                    INNER JOIN zp_Sync_Projects AS transfers
                        ON transfers.ProjectID = project.ProjectID
                    LEFT JOIN zp_Sync_ErrorCodes AS errorCodes
                        ON errorCodes.ErrorCode = transfers.ErrorCode
                WHERE
                    project.ProjectUserToken = $projectUserToken
                ORDER BY
                    transfers.ModifyDate DESC
                LIMIT
                    1
                ;";

            List<DataParameter> parameters =
                [
                    new()
                    {
                        Key = "$projectUserToken",
                        Value = projectUserToken
                    },
                ];

            DataRequest request = new(statement, parameters);

            return request;
        }

        /// <summary>
        /// Converts the specified data set containing critical error information into a ProjectCriticalErrorModel
        /// instance.
        /// </summary>
        /// <remarks>If any error occurs during the conversion process, a default model representing a
        /// failed critical error is returned instead. This method expects the data set to follow a specific structure,
        /// including columns for critical status, transfer type, and transfer size.</remarks>
        /// <param name="data">The data set containing the critical error information to convert. Must include required columns for critical
        /// status, transfer type, and transfer size.</param>
        /// <returns>A ProjectCriticalErrorModel representing the critical error details extracted from the data set. Returns a
        /// default failed model if conversion fails.</returns>
        private ProjectCriticalErrorModel DataToCriticalErrorModel(DataSet data)
        {
            // Any failure reading the row, such as a missing column, is swallowed and becomes the
            // default model, so this method never throws.
            try
            {
                DataRow transferRow = data.Tables[0].Rows[0];

                // IsCritical is compared as text, so only a value that prints as "1" counts as
                // critical; "true" or 2 would read as false.
                bool isCritical = transferRow["IsCritical"].ToString() == "1";
                // Only the exact TransferType "SYNCUP" counts as an upload; any other value,
                // including other casing, is treated as a download.
                bool isUpload = transferRow["TransferType"].ToString() == "SYNCUP";
                // TransferSize is passed to the model as its count argument. A null TransferSize
                // prints as an empty string, fails to parse and gives the default model, which
                // also drops the critical flag.
                if (!long.TryParse(transferRow["TransferSize"].ToString(), out long numFailedFiles))
                {
                    return _failCriticalErrorModel;
                }

                ProjectCriticalErrorModel lastTransferData = new(isCritical, isUpload, numFailedFiles);

                return lastTransferData;
            }
            catch
            {
                return _failCriticalErrorModel;
            }
        }
    }
}
