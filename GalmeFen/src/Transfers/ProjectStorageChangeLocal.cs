/*
 * Works out how many bytes a project still has to upload by running one SQL query against the
 * local database. GetTotalSize and GetTotalSizeAsync both build the request with
 * GetProjectFileSizeRequest, send it through the injected data accessor, and read the UploadAmount
 * column of the first returned row. An empty result or an unparseable value gives 0, while
 * exceptions from the accessor pass straight to the caller.
 */
using System.Data;
using LorraLix.DataAccess;

namespace GalmeFen.Transfers;

internal class ProjectStorageChangeLocal : IProjectStorageChangeLocal
{
    /// <summary>
    /// Set once in the constructor; both size methods send their request through it.
    /// </summary>
    private IDataAccessor _dataAccessor { get; set; }

    /// <summary>
    /// The time in milliseconds between partial checks in the Full Transfer Check.
    /// </summary>
    private const int _fullCheckWaitTimeMilliseconds = 100;

    /// <summary>
    /// Constructor defining the properties that the class will use. The _dataAccessor parameter will be
    /// supplied by dependency injection.
    /// </summary>
    /// <param name="_dataAccessor">The dependency injected <see cref="IDataAccessor"/> object.</param>
    public ProjectStorageChangeLocal(IDataAccessor _dataAccessor)
    {
        this._dataAccessor = _dataAccessor;
    }

    /// <summary>
    /// Retrieves the total size of the upload amount.
    /// </summary>
    /// <param name="projectUserToken">The project token.</param>
    /// <returns>The total upload amount measured in bytes.</returns>
    public long GetTotalSize(string projectUserToken)
    {
        try
        {
            // A new request is built on each call, and the token is bound as a parameter rather
            // than joined into the SQL text.
            DataRequest request = GetProjectFileSizeRequest(projectUserToken);
            DataSet data = _dataAccessor.Retrieve(request, string.Empty);

            // No data returned
            if (data == null || data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0)
            {
                // The query yields one row per project with this token, so no row means no project
                // matched, and that is reported as nothing to upload.
                return 0;
            }

            // UploadAmount is read through its string form. A database null becomes an empty
            // string, fails to parse and returns 0, as a missing row does; for example, "108"
            // gives 108.
            if (!long.TryParse(data.Tables[0].Rows[0]["UploadAmount"].ToString(), out long totalSize))
            {
                return 0;
            }

            return totalSize;
        }
        catch
        {
            // A bare throw rethrows the original exception with its stack trace intact, so callers
            // see the accessor's own error.
            throw;
        }
    }

    /// <summary>
    /// Asynchronously retrieves the total size of the upload amount.
    /// </summary>
    /// <param name="projectUserToken">The project token.</param>
    /// <returns>A task containing the total upload amount measured in bytes.</returns>
    public async Task<long> GetTotalSizeAsync(string projectUserToken)
    {
        try
        {
            DataRequest request = GetProjectFileSizeRequest(projectUserToken);
            // This applies the same checks as GetTotalSize and differs only in awaiting
            // RetrieveAsync, so a change to the result handling belongs in both methods.
            DataSet data = await _dataAccessor.RetrieveAsync(request, string.Empty);

            // No data returned
            if (data == null || data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0)
            {
                return 0;
            }

            if (!long.TryParse(data.Tables[0].Rows[0]["UploadAmount"].ToString(), out long totalSize))
            {
                return 0;
            }

            return totalSize;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Generates the <see cref="DataRequest"/> to retrieve the UploadAmount of the project.
    /// </summary>
    /// <param name="projectUserToken">The project token.</param>
    /// <returns>The generated data request.</returns>
    private DataRequest GetProjectFileSizeRequest(string projectUserToken)
    {
        // The query first finds, for each project with the token, the CreateDate of its newest
        // SYNCUP sync, taking the highest SyncID through ROW_NUMBER. With no such sync, the left
        // join leaves nulls and IFNULL substitutes a 1900 date, so every later change counts.
        // Files and folders are then counted only if they were modified after that date, are
        // flagged UserModified, and were not both created and deleted since it, so an item added
        // and removed between syncs adds nothing.
        try
        {
            // Each file adds the lengths of its folder path, folder name and file name plus its
            // FileSize, or no size when deleted. For example, path "a/", name "b" and file "c.txt"
            // of 100 bytes add 2+1+5+100 = 108, and the same file deleted adds 8. A file whose
            // FileModifyDate equals LastSyncDownDate is skipped unless it is deleted. Each folder
            // adds its path and name lengths plus 1, except the folder with an empty path and
            // name. Missing sums become 0 before the two totals are added.
            string sql = @"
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
                                    WHERE
                                        Projects.ProjectUserToken = $projectUserToken
                                ) AS AllSyncs
                            WHERE
                                AllSyncs.OrderBy = 1
                        ),
                        FileSizes AS
                        (
                            SELECT
                                LastSyncs.ProjectID,
                                SUM(length(FolderPath) + length(FolderName) + length(FileName)
                                    + CASE
                                        WHEN Files.Status = 'Deleted' THEN
                                             0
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
                                    )
                            GROUP BY
                                LastSyncs.ProjectID
                        )
                    SELECT
                        IFNULL(FileSizes.FileSize, 0) + IFNULL(FolderSizes.FolderSize, 0) AS UploadAmount
                    FROM
                        zp_Projects AS Projects
                        LEFT JOIN FileSizes
                            ON FileSizes.ProjectID = Projects.ProjectID
                        LEFT JOIN FolderSizes
                            ON FolderSizes.ProjectID = Projects.ProjectID
                    WHERE
                        Projects.ProjectUserToken = $projectUserToken
                    ;";
            List<DataParameter> parameters =
            [
                new DataParameter()
                {
                    // The key carries the $ prefix used in the SQL, and this one parameter serves
                    // both places where the query compares ProjectUserToken.
                    Key = "$projectUserToken",
                    Value = projectUserToken,
                },
            ];

            return new DataRequest(sql, parameters);
        }
        catch
        {
                throw;
        }
    }
}
