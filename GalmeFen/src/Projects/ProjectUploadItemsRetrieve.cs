/*
 * Builds the list of local changes to upload for one project. RetrieveAsync first finds the
 * creation time of the project's newest upload sync record, or a fixed early sentinel date when
 * there is none. It then runs one query for changed folders and one for changed files against that
 * cut-off and returns folders followed by files. Both queries keep only user-modified rows changed
 * after the cut-off, label each as Added, Modified or Deleted, and compute a size figure. Rows
 * with null text or a size that is not a long are dropped.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using LorraLix.DataAccess;
using GalmeFen.Models;
using System.Linq;

namespace GalmeFen.Projects;

internal class ProjectUploadItemsRetrieve : IProjectUploadItemsRetrieve
{
    #region Constructor

    public ProjectUploadItemsRetrieve(IDataAccessor _dataAccessor)
    {
        dataAccessor = _dataAccessor;
    }

    #endregion

    #region Variables

    private readonly IDataAccessor dataAccessor;

    #endregion

    #region Functions

    /// <summary>
    /// An exception from any of the three queries is rethrown unchanged, so no partial list is ever
    /// returned.
    /// </summary>
    public async Task<List<ProjectTransferItemModel>> RetrieveAsync(ProjectModel project)
    {
        try
        {
            // The cut-off must be fetched first because both item queries filter on it, and
            // passing one value gives folders and files the same cut-off.
            var lastUploadDate = await GetLastUploadDateAsync(project);
            var allItems = await GetFolderDetailsAsync(project, lastUploadDate);
            // Files are appended after folders, so every folder comes before any file, each group
            // in its own query's sort order.
            allItems.AddRange(await GetFileDetailsAsync(project, lastUploadDate));

            return allItems;
        }
        catch (Exception)
        {
            throw;
        }
    }

    private async Task<string> GetLastUploadDateAsync(ProjectModel project)
    {
        // Takes the CreateDate of the SYNCUP record with the highest SyncID for this project
        // token; other transfer types are ignored, and LIMIT 1 keeps only that record.
        var query = $@"
                SELECT
                    lastSync.CreateDate
                FROM
                    zp_projects AS projects
                    INNER JOIN zp_Sync_Projects AS lastSync
                        ON lastSync.ProjectID = projects.ProjectID
                WHERE
                    projects.ProjectUserToken = $projectUserToken
                    AND lastSync.TransferType = 'SYNCUP'
                ORDER BY
                    lastSync.SyncID DESC
                LIMIT 1
                ;";

        var parameters = new List<DataParameter>(1)
        {
            new DataParameter()
            {
                Key = "$projectUserToken",
                Value = project.ProjectUserToken
            }
        };

        try
        {
            var dataSet = await dataAccessor.RetrieveAsync(new DataRequest(query, parameters), "");

            // With no SYNCUP record the sentinel is returned, which makes every later timestamp in
            // the same layout compare as newer. The sentinel also switches on the first-upload
            // branch in both item queries.
            if (dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
            {
                return "1900-01-01 00:00:00.000";
            }

            var createDate = dataSet.Tables[0].Rows[0]["CreateDate"].ToString();

            if (createDate == null)
            {
                return "1900-01-01 00:00:00.000";
            }

            return createDate;
        }
        catch (Exception)
        {
            throw;
        }
    }

    private async Task<List<ProjectTransferItemModel>> GetFolderDetailsAsync(ProjectModel project, string lastUploadDate)
    {
        try
        {
            var folderItems = new List<ProjectTransferItemModel>();

            // The platform separator is interpolated into the SQL text. A top-level folder (empty
            // FolderPath) yields just its name in any status, and the WHERE clause drops the root
            // row with both parts empty. Status is Added when the user created the folder after
            // the cut-off, otherwise Modified if Active, otherwise Deleted. FolderSize is path
            // length plus name length plus one: path a/b with name c gives 3 + 1 + 1 = 5, and
            // top-level docs gives 0 + 4 + 1 = 5.
            var query = $@"
                    SELECT
                        CASE
                            WHEN folders.FolderPath = '' AND folders.FolderName = '' THEN
                                ''
                            WHEN folders.FolderPath = '' AND folders.Status = 'Active' THEN
                                folders.FolderName
                            WHEN folders.FolderPath = '' THEN
                                folders.FolderName
                            ELSE
                                folders.FolderPath || '{Path.DirectorySeparatorChar}' || folders.FolderName
                            END AS FolderPath,
                        CASE
                            WHEN folders.CreateDate > $lastUpload AND folders.UserCreated = 1 THEN
                                'Added'
                            WHEN folders.Status = 'Active' THEN
                                'Modified'
                            ELSE
                                'Deleted'
                            END AS Status,
                        length(folders.FolderPath) + length(folders.FolderName) + 1 AS FolderSize,
                        folders.ModifyDate
                    FROM
                        zp_Projects AS projects
                        INNER JOIN zp_Projects_Folders AS folders
                            ON folders.ProjectID = projects.ProjectID
                    WHERE
                        projects.ProjectUserToken = $projectUserToken
                        AND folders.ModifyDate > $lastUpload
                        AND folders.UserModified = 1
                        AND NOT
                            (
                                folders.FolderPath = ''
                                AND folders.FolderName = ''
                            )
                        AND NOT
                            (
                                folders.Status = 'Deleted'
                                AND folders.CreateDate > $lastUpload
                                AND folders.UserCreated = 1
                                AND NOT
                                    (
                                        $lastUpload = '1900-01-01 00:00:00.000'
                                        AND folders.UserModified = 1
                                    )
                            )
                    ORDER BY
                        folders.FolderName,
                        folders.FolderPath
                    ;";

            // Besides requiring ModifyDate after $lastUpload and UserModified = 1, the query drops
            // Deleted folders that the user created after $lastUpload. Because UserModified = 1
            // already holds, the inner NOT reduces to whether $lastUpload equals the sentinel, so
            // on a first upload those rows are kept.
            var parameters = new List<DataParameter>(2)
            {
                new DataParameter()
                {
                    Key = "$projectUserToken",
                    Value = project.ProjectUserToken
                },
                new DataParameter()
                {
                    Key = "$lastUpload",
                    Value = lastUploadDate
                }
            };

            var dataSet = await dataAccessor.RetrieveAsync(new DataRequest(query, parameters), "");

            // A missing data set or table gives an empty list, to which RetrieveAsync still
            // appends the file items.
            if (dataSet == null || dataSet.Tables.Count == 0)
            {
                return folderItems;
            }

            // Each column is read as text, and a null value skips only that row instead of failing
            // the whole list.
            foreach (var row in dataSet.Tables[0].Rows.Cast<System.Data.DataRow>())
            {
                var folderPath = row["FolderPath"].ToString();

                if (folderPath == null)
                {
                    continue;
                }

                var status = row["Status"].ToString();

                if (status == null)
                {
                    continue;
                }

                var sizeString = row["FolderSize"].ToString();

                // A row whose size text does not parse as a whole number, such as an empty value,
                // is skipped.
                if (sizeString == null || !long.TryParse(sizeString, out var size))
                {
                    continue;
                }

                var modifiedTicks = row["ModifyDate"].ToString();

                if (modifiedTicks == null)
                {
                    continue;
                }

                folderItems.Add(new ProjectTransferItemModel("Folder", folderPath, status, size, modifiedTicks));
            }

            return folderItems;
        }
        catch (Exception)
        {
            throw;
        }
    }

    private async Task<List<ProjectTransferItemModel>> GetFileDetailsAsync(ProjectModel project, string lastUploadDate)
    {
        try
        {
            var fileItems = new List<ProjectTransferItemModel>();

            // The SQL is built by concatenation, with the platform separator placed between the
            // path parts. A file in the root folder gives just FileName, one in a top-level folder
            // gives FolderName/FileName, and any other gives FolderPath/FolderName/FileName. The
            // size adds the three name lengths, plus FileSize unless the file is Deleted, and
            // counts no separators. For example, folder path a, folder b and file c.txt with
            // FileSize 100 give 1 + 1 + 5 + 100 = 107, or 7 if deleted.
            var query = @"
                    SELECT
                        CASE
                            WHEN folders.FolderPath = '' AND folders.FolderName = '' THEN
                                ''
                            WHEN folders.FolderPath = '' AND files.Status = 'Active' THEN
                                folders.FolderName || '" + Path.DirectorySeparatorChar.ToString() + @"'
                            WHEN folders.FolderPath = '' THEN
                                folders.FolderName || '" + Path.DirectorySeparatorChar.ToString() + @"'
                            ELSE
                                folders.FolderPath || '" + Path.DirectorySeparatorChar.ToString() + @"' || folders.FolderName || '" + Path.DirectorySeparatorChar.ToString() + @"'
                            END
                        || files.FileName AS FilePath,
                        CASE
                            WHEN files.CreateDate > $lastUpload AND files.UserCreated = 1 THEN
                                'Added'
                            WHEN files.Status = 'Active' THEN
                                'Modified'
                            ELSE
                                'Deleted'
                            END AS Status,
                        length(folders.FolderPath) + length(folders.FolderName) + length(files.FileName)
                            + CASE
                                WHEN files.Status = 'Deleted' THEN
                                     0
                                ELSE
                                    files.FileSize
                                END AS FileSize,
                        files.ModifyDate
                    FROM
                        zp_Projects AS projects
                        INNER JOIN zp_Projects_Files AS files
                            ON files.ProjectID = projects.ProjectID
                        INNER JOIN zp_Projects_folders AS folders
                            ON folders.FolderID = files.FolderID
                    WHERE
                        projects.ProjectUserToken = $projectUserToken
                        AND files.ModifyDate > $lastUpload
                        AND files.UserModified = 1
                        AND NOT
                            (
                                files.Status = 'Deleted'
                                AND files.CreateDate > $lastUpload
                                AND files.UserCreated = 1
                                AND NOT
                                    (
                                        $lastUpload = '1900-01-01 00:00:00.000'
                                        AND files.UserModified = 1
                                    )
                            )
                        AND
                            (
                                files.FileModifyDate <> IFNULL(files.LastSyncDownDate, '1900-01-01 00:00:00.000')
                                OR
                                files.Status = 'Deleted'
                            )
                    ORDER BY
                        folders.FolderName,
                        folders.FolderPath,
                        files.FileName
                    ;";

            // $lastUpload drives the same created-then-deleted exclusion as the folder query,
            // again lifted on a first upload. The extra filter keeps a live file only when
            // FileModifyDate differs from LastSyncDownDate, reading a null LastSyncDownDate as the
            // sentinel. Deleted files pass it regardless.
            var parameters = new List<DataParameter>(2)
            {
                new DataParameter()
                {
                    Key = "$projectUserToken",
                    Value = project.ProjectUserToken
                },
                new DataParameter()
                {
                    Key = "$lastUpload",
                    Value = lastUploadDate
                }
            };

            var dataSet = await dataAccessor.RetrieveAsync(new DataRequest(query, parameters), "");

            // With no data set or table no file items are added, and RetrieveAsync returns only
            // the folder items.
            if (dataSet == null || dataSet.Tables.Count == 0)
            {
                return fileItems;
            }

            // Same per-row checks as the folder loop; each kept row becomes a File item with
            // ModifyDate passed through as unparsed text.
            foreach (var row in dataSet.Tables[0].Rows.Cast<System.Data.DataRow>())
            {
                var filePath = row["FilePath"].ToString();

                if (filePath == null)
                {
                    continue;
                }

                var status = row["Status"].ToString();

                if (status == null)
                {
                    continue;
                }

                var sizeString = row["FileSize"].ToString();

                if (sizeString == null || !long.TryParse(sizeString, out var size))
                {
                    continue;
                }

                var modifiedTicks = row["ModifyDate"].ToString();

                if (modifiedTicks == null)
                {
                    continue;
                }

                fileItems.Add(new ProjectTransferItemModel("File", filePath, status, size, modifiedTicks));
            }

            return fileItems;
        }
        catch (Exception)
        {
            throw;
        }
    }

    #endregion
}
