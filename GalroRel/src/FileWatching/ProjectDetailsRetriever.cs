/*
 * Gets one project's user token and an estimate of how much would need uploading since its last
 * upward sync, and returns both in an UploadDownloadEventArgs. One query finds the last SYNCUP
 * time, adds up the files and folders the user changed after it, and combines the two totals. The
 * C# side checks the single result row and converts the amount to a long. A missing row or a value
 * that cannot be parsed raises an exception instead of returning a default.
 */
using System;
using System.Collections.Generic;
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching;

internal class ProjectDetailsRetriever : IProjectDetailsRetriever
{
    private readonly IDataAccessor _dataAccessor;

    public ProjectDetailsRetriever(IDataAccessor _dataAccessor)
    {
        this._dataAccessor = _dataAccessor;
    }

    public UploadDownloadEventArgs Retrieve(ProjectData projectData)
    {
        // LastSyncs uses ROW_NUMBER to pick the SYNCUP sync with the highest SyncID. The LEFT JOIN
        // together with IFNULL gives a project that never synced up the query's fallback timestamp
        // instead, so all of its user-modified entries are counted.
        try
        {
            // Each file counted adds the lengths of its folder path, folder name and file name,
            // plus its size. Deleted files add only the name lengths. Example: path "a", folder
            // "b", file "c.txt" of 100 bytes adds 1+1+5+100 = 107. A file is skipped if it was
            // both created and deleted since the last sync, and it counts only if it is deleted or
            // its FileModifyDate differs from LastSyncDownDate. Folders add their path and name
            // lengths plus one; the root folder and folders created and deleted since the last
            // sync are skipped.
            string sql = """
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
                                    Projects.ProjectID = $projectID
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
                    projects.ProjectUserToken,
                    IFNULL(FileSizes.FileSize, 0) + IFNULL(FolderSizes.FolderSize, 0) AS UploadAmount
                FROM
                    zp_Projects AS Projects
                    LEFT JOIN FileSizes
                        ON FileSizes.ProjectID = Projects.ProjectID
                    LEFT JOIN FolderSizes
                        ON FolderSizes.ProjectID = Projects.ProjectID
                WHERE
                    Projects.ProjectID = $projectID
                ;
            """;

            // The single $projectID parameter is bound in both places the query uses it: the
            // LastSyncs subquery and the final SELECT.
            List<DataParameter> parameters = new()
            {
                new DataParameter { Key = "$projectID", Value = projectData.ProjectID}
            };

            var ds = _dataAccessor.Retrieve(new DataRequest(sql, parameters), "");
            // The outer LEFT JOINs and IFNULL give an UploadAmount of 0 when nothing has changed.
            // So an empty result means the project ID itself was not found in zp_Projects.
            if (ds is null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                throw new InvalidOperationException($"Unable to retrieve project data for project {projectData.ProjectID}");
            }

            var userToken = ds.Tables[0].Rows[0]["ProjectUserToken"].ToString();
            if (userToken is null)
            {
                throw new InvalidOperationException("No ProjectUserToken column found.");
            }

            // The amount is parsed as a double using the current culture, then the cast to long
            // truncates it toward zero, so "1536.9" becomes 1536. A null string throws
            // InvalidOperationException, and text that is not a number throws
            // InvalidCastException.
            if (!double.TryParse(ds.Tables[0].Rows[0]["UploadAmount"].ToString() ?? throw new InvalidOperationException("No UploadAmount column found."),
                out double uploadAmount))
            {
                throw new InvalidCastException("Upload amount is not a valid double.");
            }

            // The third constructor argument is left at its default value.
            return new UploadDownloadEventArgs(userToken, (long)uploadAmount, default);

        }
        catch
        {
            throw;
        }
    }
}
