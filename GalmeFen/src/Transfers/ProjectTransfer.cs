/*
 * Reads project rows from SQLite through the injected IDataAccessor and turns them into
 * ProjectTransferModel lists. The transfer query estimates each project's pending upload since its
 * last completed SYNCUP. It also reports SyncDownAvailable as the download amount. Each lookup has
 * a synchronous and an asynchronous form that builds a DataRequest, calls Retrieve or
 * RetrieveAsync, and hands the resulting DataSet to ProcessTransferData or ProcessProjectData.
 * Exceptions are swallowed at every level, so callers get an empty list or null instead of an
 * error.
 */
using System.Data;
using GalmeFen.Models;
using LorraLix.DataAccess;

namespace GalmeFen.Transfers;

internal class ProjectTransfer : IProjectTransfer
{
    /// <summary>
    /// Assigned once in the constructor and used by every query method; all reads go through it.
    /// </summary>
    private IDataAccessor _dataAccessor;

    // LastSyncs: Find the last sync for each project
    // FileSizes: Sum the file size not sync'd
    // FolderSizes: Calculate the length of any folders not sync'd
    // Main Query: Sum FileSizes and FolderSizes to determine approximate UploadAmount
    //             Determine DownloadAmount from Projects.SyncDownAvailable

    private const string _retrieveProjectTransferSQL = @"
            WITH LastSyncs AS
                (
                    SELECT
                        AllSyncs.ProjectID,
                        AllSyncs.CreateDate
                    FROM
                        (
                            SELECT
                                Projects.ProjectID,
                                IFNULL(Syncs.CreateDate, '1900-01-01 00:00:00.000') AS CreateDate,
                                ROW_NUMBER() OVER (PARTITION BY Projects.ProjectID ORDER BY Syncs.SyncID DESC) AS OrderBy
                            FROM
                                zp_Projects AS Projects
                                LEFT JOIN zp_Sync_Projects AS Syncs
                                    ON Syncs.ProjectID = Projects.ProjectID
                                    AND Syncs.TransferType = 'SYNCUP'
                                    AND Syncs.TransferStatus = 'Complete'
                                    AND Syncs.ServerTransferStatus = 'COMPLETE'
                            WHERE
                                Projects.MergeProjectID = -1
                                AND Projects.HistoryProjectID = -1
                                AND Projects.ProjectType NOT LIKE '%DELETE%'
                        ) AS AllSyncs
                    WHERE
                        AllSyncs.OrderBy = 1
                ),
                FileSizes AS
                (
                    SELECT
                        LastSyncs.ProjectID,
                        SUM(CASE
                                WHEN Files.Status = 'Deleted' THEN
                                    length(FolderPath) + length(FolderName) + length(FileName) + 1
                                ELSE
                                    FileSize
                                END
                            ) AS FileSize
                    FROM
                        LastSyncs
                        INNER JOIN zp_Projects_Files AS Files
                            ON Files.ProjectID = LastSyncs.ProjectID
                            AND Files.ModifyDate > LastSyncs.CreateDate
                            AND Files.UserModified = 1
                            AND NOT
                                (
                                    Files.UserCreated = 1
                                    AND Files.Status = 'Deleted'
                                    AND Files.CreateDate > LastSyncs.CreateDate
                                    AND NOT
                                        (
                                            LastSyncs.CreateDate = '1900-01-01 00:00:00.000'
                                            AND Files.UserModified = 1
                                        )
                                )
                            AND
                                (
                                    Files.FileModifyDate <> IFNULL(LastSyncDownDate, '1900-01-01 00:00:00.000')
                                    OR
                                    Files.Status = 'Deleted'
                                )
                        INNER JOIN zp_Projects_Folders AS Folders
                            ON Folders.FolderID = Files.FolderID
                    GROUP BY
                        LastSyncs.ProjectID
                ),
                FolderSizes AS
                (
                    SELECT
                        LastSyncs.ProjectID,
                        SUM(length(FolderPath) + length(FolderName) + 1) AS FolderSize
                    FROM
                        LastSyncs
                        INNER JOIN zp_Projects_Folders AS Folders
                    WHERE
                        Folders.ProjectID = LastSyncs.ProjectID
                        AND Folders.ModifyDate > LastSyncs.CreateDate
                        AND Folders.UserModified = 1
                        AND NOT
                            (
                                Folders.FolderPath = ''
                                AND Folders.FolderName = ''
                            )
                        AND NOT
                            (
                                Folders.UserCreated = 1
                                AND Folders.Status = 'Deleted'
                                AND Folders.CreateDate > LastSyncs.CreateDate
                                AND NOT
                                    (
                                        LastSyncs.CreateDate = '1900-01-01 00:00:00.000'
                                        AND Folders.UserModified = 1
                                    )
                            )
                    GROUP BY
                        LastSyncs.ProjectID
                )
            SELECT
                Projects.ProjectUserToken,
                Projects.DisplayName,
                Projects.LocalRootFolder,
                IFNULL(FileSizes.FileSize, 0) + IFNULL(FolderSizes.FolderSize, 0) AS UploadAmount,
                Projects.SyncDownAvailable AS DownloadAmount
            FROM
                zp_Projects AS Projects
                LEFT JOIN FileSizes
                    ON FileSizes.ProjectID = Projects.ProjectID
                LEFT JOIN FolderSizes
                    ON FolderSizes.ProjectID = Projects.ProjectID
            WHERE
                Projects.MergeProjectID = -1
                AND Projects.HistoryProjectID = -1
                AND Projects.ProjectType NOT LIKE '%DELETE%'
                AND IFNULL($projectUserToken, Projects.ProjectUserToken) == Projects.ProjectUserToken
                AND (
                        UploadAmount != 0
                       OR
                        DownloadAmount != 0
                    )  
            ;";

    /// <summary>
    /// Uses the same project filter as the transfer query (not merged, not a history copy, type not
    /// containing DELETE) but returns no sizes.
    /// </summary>
    private const string _retrieveProjectSQL = @"
            SELECT
                ProjectUserToken,
                DisplayName,
                LocalRootFolder
            FROM
                zp_Projects
            WHERE
                MergeProjectID = -1
                AND HistoryProjectID = -1
                AND ProjectType NOT LIKE '%DELETE%'
           ;";

    /// <summary>
    /// Filters on token, MergeProjectID and HistoryProjectID only; unlike the other two queries it
    /// does not exclude project types containing DELETE.
    /// </summary>
    private const string _retrieveSelectedProjectSQL = @"
            SELECT
                ProjectUserToken,
                DisplayName,
                LocalRootFolder
            FROM
                zp_Projects
            WHERE
                ProjectUserToken = $projectUserToken
                AND MergeProjectID = -1
                AND HistoryProjectID = -1
            ;";

    public ProjectTransfer(IDataAccessor dataAccessor)
    {
        _dataAccessor = dataAccessor;
    }

    #region GetTransferData

    /// <summary>
    /// Retrieve the data to display in the Project Transfer dialog
    /// </summary>
    /// <param name="projectUserToken">Optional project to limit the results to</param>
    /// <returns>List of ProjectTransferModel items or an empty list (no null)</returns>
    public ICollection<ProjectTransferModel> GetTransferData(string? projectUserToken = null)
    {
        // Any failure in building the request, querying or processing ends in the empty list
        // below, so a failure looks the same as no pending transfers.
        try
        {
            List<DataParameter> dataParameters =
                [
                    new DataParameter
                    {
                        // When no token is given, the text NS_NULL is sent instead. The query's
                        // IFNULL clause matches every project only if the parameter reaches SQLite
                        // as NULL; otherwise a row is kept only when ProjectUserToken equals the
                        // parameter.
                        Key = "$projectUserToken", Value = projectUserToken ?? "NS_NULL"
                    }
                ];

            DataRequest dr = new DataRequest(_retrieveProjectTransferSQL, dataParameters, null);

            DataSet retrievedData = _dataAccessor.Retrieve(dr, "");

            // UploadAmount counts only user-modified items changed after the last completed
            // SYNCUP, or after 1900-01-01 when there is none. Live files add FileSize; deleted
            // files and changed folders add path lengths plus one. For example, a 5000-byte file
            // plus a deleted file "a/" "b" "c.txt" (2+1+5+1=9) plus folder "a/" "b" (2+1+1=4)
            // gives 5013. Projects whose upload and download amounts are both zero are left out.
            return ProcessTransferData(retrievedData);
        }
        catch
        {
            // Returning a fresh empty list keeps the documented promise of never returning null.
            return new List<ProjectTransferModel>();
        }
    }

    /// <summary>
    /// Retrieve the data to display in the Project Transfer dialog
    /// </summary>
    /// <param name="projectUserToken">Optional project to limit the results to</param>
    /// <returns>List of ProjectTransferModel items or an empty list (no null)</returns>
    public async Task<ICollection<ProjectTransferModel>> GetTransferDataAsync(string? projectUserToken = null)
    {
        // Same steps as GetTransferData, including the NS_NULL substitution, but awaits
        // RetrieveAsync.
        try
        {
            List<DataParameter> dataParameters =
                [
                    new DataParameter
                    {
                        Key = "$projectUserToken", Value = projectUserToken ?? "NS_NULL"
                    }
                ];

            DataRequest dr = new DataRequest(_retrieveProjectTransferSQL, dataParameters, null);

            DataSet retrievedData = await _dataAccessor.RetrieveAsync(dr, "");

            return ProcessTransferData(retrievedData);
        }
        catch
        {
            // A faulted RetrieveAsync is caught here too, so the returned task always completes
            // with a list.
            return new List<ProjectTransferModel>();
        }
    }

    #endregion GetTransferData

    #region GetProjectData

    /// <summary>
    /// Return all projects.
    /// </summary>
    /// <returns>List of ProjectTransferModel items, populated with Zero File Sizes - or an empty list (no null)</returns>
    public ICollection<ProjectTransferModel> GetProjectData()
    {
        // Takes no parameters, so the request carries a null parameter list.
        try
        {
            DataRequest dr = new DataRequest(_retrieveProjectSQL, null, null);

            DataSet retrievedData = _dataAccessor.Retrieve(dr, "");

            // ProcessProjectData sets both amounts to zero for every project returned.
            return ProcessProjectData(retrievedData);
        }
        catch
        {
            return new List<ProjectTransferModel>();
        }
    }

    /// <summary>
    /// Asynchronously return all projects.
    /// </summary>
    /// <returns>List of ProjectTransferModel items, populated with Zero File Sizes - or an empty list (no null)</returns>
    public async Task<ICollection<ProjectTransferModel>> GetProjectDataAsync()
    {
        try
        {
            DataRequest dr = new DataRequest(_retrieveProjectSQL, null, null);

            DataSet retrievedData = await _dataAccessor.RetrieveAsync(dr, "");

            return ProcessProjectData(retrievedData);
        }
        catch
        {
            // Failures end here as an empty list, as in the synchronous form.
            return new List<ProjectTransferModel>();
        }
    }

    /// <summary>
    /// Return a specific project.
    /// </summary>
    /// <param name="projectUserToken">Return this specific project.</param>
    /// <returns>ProjectTransferModel or null.  No zero File Sizes are created.</returns>
    public ProjectTransferModel? GetProjectData(string projectUserToken)
    {
        // Failure here yields null, the same result as an unknown token.
        try
        {
            List<DataParameter> dataParameters =
                [
                    new DataParameter
                    {
                        // The token is passed unchanged with no NS_NULL substitution, so a null
                        // argument is sent as a null value.
                        Key = "$projectUserToken", Value = projectUserToken
                    }
                ];

            DataRequest dr = new DataRequest(_retrieveSelectedProjectSQL, dataParameters, null);

            DataSet retrievedData = _dataAccessor.Retrieve(dr, "");

            // FirstOrDefault gives null when no row matches; if several rows share the token, only
            // the first is returned.
            return ProcessProjectData(retrievedData).FirstOrDefault();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Return a specific project.
    /// </summary>
    /// <param name="projectUserToken">Return this specific project.</param>
    /// <returns>ProjectTransferModel or null.  No zero File Sizes are created.</returns>
    public async Task<ProjectTransferModel?> GetProjectDataAsync(string projectUserToken)
    {
        try
        {
            List<DataParameter> dataParameters =
                [
                    new DataParameter
                    {
                        Key = "$projectUserToken", Value = projectUserToken
                    }
                ];

            DataRequest dr = new DataRequest(_retrieveSelectedProjectSQL, dataParameters, null);

            DataSet retrievedData = await _dataAccessor.RetrieveAsync(dr, "");

            // Same result rules as the synchronous overload: first matching row or null.
            return ProcessProjectData(retrievedData).FirstOrDefault();
        }
        catch
        {
            return null;
        }
    }

    #endregion GetProjectData

    /// <summary>
    /// Take the retrieved data from SQLite and format it into the model for this process.  Designed for projects with files to transfer.
    /// </summary>
    /// <param name="retrievedData">DataSet from SQLite</param>
    private ICollection<ProjectTransferModel> ProcessTransferData(DataSet retrievedData)
    {
        try
        {
            // A null DataSet, a DataSet with no tables or an empty first table all give an empty
            // list; only the first table is read.
            if (retrievedData is null || retrievedData.Tables.Count == 0 || retrievedData.Tables[0].Rows.Count == 0)
            {
                return new List<ProjectTransferModel>();
            }
            else
            {
                ICollection<ProjectTransferModel> rv = new List<ProjectTransferModel>();

                foreach (DataRow dr in retrievedData.Tables[0].Rows)
                {
                    // ToString on a DBNull value yields an empty string, so a NULL column passes
                    // these null checks and becomes empty text instead of skipping the row.
                    string? projectUserToken = dr["ProjectUserToken"].ToString();

                    if (projectUserToken is not null)
                    {
                        string? displayName = dr["DisplayName"].ToString();

                        if (displayName is not null)
                        {
                            string? localRootFolder = dr["LocalRootFolder"].ToString();

                            if (localRootFolder is not null)
                            {
                                // Both amounts are parsed with the current culture. A row whose
                                // UploadAmount or DownloadAmount does not parse, such as a NULL
                                // SyncDownAvailable read as empty text, is skipped silently
                                // instead of failing the whole list.
                                if (double.TryParse(dr["UploadAmount"].ToString(), out double uploadAmount)
                                 && double.TryParse(dr["DownloadAmount"].ToString(), out double downloadAmount))
                                {
                                    rv.Add(new ProjectTransferModel(projectUserToken,
                                                                    displayName,
                                                                    localRootFolder,
                                                                    uploadAmount,
                                                                    downloadAmount));
                                }
                            }
                        }
                    }
                }

                return rv;
            }
        }
        catch
        {
            // An exception part-way through the loop discards the rows already collected and
            // returns an empty list.
            return new List<ProjectTransferModel>();
        }
    }

    /// <summary>
    /// Take the retrieved data from SQLite and format it into the model for this process.  Designed for all projects but zero file sizes.
    /// </summary>
    /// <param name="retrievedData">DataSet from SQLite</param>
    private ICollection<ProjectTransferModel> ProcessProjectData(DataSet retrievedData)
    {
        try
        {
            if (retrievedData is null || retrievedData.Tables.Count == 0 || retrievedData.Tables[0].Rows.Count == 0)
            {
                return new List<ProjectTransferModel>();
            }
            else
            {
                ICollection<ProjectTransferModel> rv = new List<ProjectTransferModel>();

                foreach (DataRow dr in retrievedData.Tables[0].Rows)
                {
                    string? projectUserToken = dr["ProjectUserToken"].ToString();

                    if (projectUserToken is not null)
                    {
                        string? displayName = dr["DisplayName"].ToString();

                        if (displayName is not null)
                        {
                            string? localRootFolder = dr["LocalRootFolder"].ToString();

                            if (localRootFolder is not null)
                            {
                                // Sizes are fixed at zero because the project queries select no
                                // amount columns.
                                rv.Add(new ProjectTransferModel(projectUserToken,
                                                                displayName,
                                                                localRootFolder,
                                                                0,
                                                                0));
                            }
                        }
                    }
                }

                return rv;
            }
        }
        catch
        {
            return new List<ProjectTransferModel>();
        }
    }
}
