/*
 * Reconciles the stored folder list of a project with the folders actually on disk. Every
 * directory under the project path is staged as a path/name pair in zp_Projects_FullCheck_Folders.
 * Staged rows that hit an exclusion rule or contain a trailing space are then dropped. The rest is
 * merged into zp_Projects_Folders by inserting new folders, reactivating or re-casing matched
 * ones, and marking stored folders missing from the staging table as Deleted. All statements are
 * collected first and handed to the data accessor in one Execute call. Their order matters: the
 * filters must run before the merge, or excluded folders would be stored.
 */
using System;
using System.Collections.Generic;
using LorraLix.DataAccess;
using GalroRel.Models;
using System.IO;

namespace GalroRel.FullChecking
{
    internal class FullCheckFolders : IFullCheckFolders
    {
        private IDataAccessor dataAccessor;

        public FullCheckFolders(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Any failure while enumerating directories or building requests leaves the database
        /// untouched, because the requests are only executed at the end, and the exception reaches
        /// the caller.
        /// </summary>
        public void Process(ProjectData projectData)
        {
            try
            {
                List<DataRequest> requests = new List<DataRequest>();
                // Recursive, so each nested directory is listed once with its full path.
                string[] directories = System.IO.Directory.GetDirectories(projectData.LocalPath, "*", System.IO.SearchOption.AllDirectories);

                string query = @"
                    INSERT INTO zp_Projects_FullCheck_Folders (ProjectID, FolderPath, FolderName)
                    VALUES
                        (
                            $projectID,
                            UPPER($folderPath),
                            $folderName
                        )
                    ;";

                List<DataParameter> parameter;
                string folderPath;
                string directoryWithoutBasePath;
                string basePath;
                string directoryName;
                int lastSeparatorIndex;

                foreach (var directory in directories)
                {
                    // Strips the project path plus one separator, so LocalPath must not end in a
                    // separator: with LocalPath "C:\Proj", "C:\Proj\Docs\Reports" becomes
                    // "Docs\Reports".
                    directoryWithoutBasePath = directory.Substring(projectData.LocalPath.Length + 1, directory.Length - (projectData.LocalPath.Length + 1));
                    lastSeparatorIndex = directoryWithoutBasePath.LastIndexOf(Path.DirectorySeparatorChar);
                    // A top-level folder such as "Docs" has no separator, so it is stored with an
                    // empty FolderPath and FolderName "Docs".
                    if (lastSeparatorIndex == -1)
                    {
                        basePath = "";
                        directoryName = directoryWithoutBasePath;
                    }
                    else
                    {
                        // For "Docs\Reports" the last separator is at index 4, giving basePath
                        // "Docs" and, after moving past the separator, directoryName "Reports".
                        basePath = directoryWithoutBasePath.Substring(0, lastSeparatorIndex);

                        folderPath = directoryWithoutBasePath;
                        lastSeparatorIndex = lastSeparatorIndex + 1;
                        directoryName = folderPath.Substring(lastSeparatorIndex, folderPath.Length - lastSeparatorIndex);
                    }

                    // The staging insert upper-cases FolderPath but keeps FolderName as on disk,
                    // so stored paths compare by exact text while names keep their casing.
                    parameter = new List<DataParameter>
                    {
                        new DataParameter { Key = "$projectID", Value = projectData.ProjectID },
                        new DataParameter { Key = "$folderPath", Value = basePath },
                        new DataParameter { Key = "$folderName", Value = directoryName },
                    };
                    requests.Add(new DataRequest(query, parameter));
                }

                // Appends a separator to both sides so that an exclusion "Docs" removes "DOCS\"
                // and everything below it but not "DOCS2\"; exclusion rows with an empty or null
                // ExcludedFolder are ignored.
                query = @"
                    DELETE
                    FROM
                        zp_Projects_FullCheck_Folders
                    WHERE
                        FullCheckFolderID IN
                            (
                                SELECT
                                    new.FullCheckFolderID
                                FROM
                                    zp_Projects_FullCheck_Folders AS new
                                    INNER JOIN zp_Projects_Exclusions AS excludes
                                        ON excludes.ProjectID = new.ProjectID
                                        AND CASE
                                                WHEN new.FolderPath = '' THEN
                                                    new.FolderName || '" + System.IO.Path.DirectorySeparatorChar.ToString() + @"'
                                                ELSE
                                                    new.FolderPath || '" + System.IO.Path.DirectorySeparatorChar.ToString() + @"' || new.FolderName || '" + System.IO.Path.DirectorySeparatorChar.ToString() + @"'
                                                END LIKE excludes.ExcludedFolder || '" + System.IO.Path.DirectorySeparatorChar.ToString() + @"' || '%'
                                WHERE
                                    new.ProjectID = $projectID
                                    AND IFNULL(excludes.ExcludedFolder, '') <> ''
                            )
                    ;";

                parameter = new List<DataParameter>
                {
                    new DataParameter { Key = "$projectID", Value = projectData.ProjectID },
                };
                requests.Add(new DataRequest(query, parameter));

                // Removes folders whose own name ends in a space or whose path has any segment
                // ending in a space, matching the trailing-space rule in CheckExcluded.IsExcluded.
                query = @"
                    DELETE
                    FROM
                        zp_Projects_FullCheck_Folders
                    WHERE
                        ProjectID = $projectID
                        AND
                            (
                                FolderName LIKE '% '
                                OR
                                FolderPath LIKE '% '
                                OR
                                FolderPath LIKE '% ' || '" + System.IO.Path.DirectorySeparatorChar + @"' || '%'
                            )
                    ;";

                // Reuses the parameter list holding only the project ID.
                requests.Add(new DataRequest(query, parameter));

                // Only staged folders with no stored row of the same path and case-insensitively
                // equal name are inserted, so a folder renamed only in letter case is not
                // duplicated but handled by the following update.
                query = @"
                    INSERT INTO zp_Projects_Folders (ProjectID, FolderPath, FolderName, Status, CreateDate, UserCreated, ModifyDate, UserModified)
                    SELECT
                        newFolders.ProjectID,
                        newFolders.FolderPath,
                        newFolders.FolderName,
                        'Active',
                        $createDate,
                        1,
                        $createDate,
                        1
                    FROM
                        zp_Projects_FullCheck_Folders AS newFolders
                    WHERE
                        newFolders.ProjectID = $projectID
                        AND NOT EXISTS
                            (
                                SELECT
                                    1
                                FROM
                                    zp_Projects_Folders AS existing
                                WHERE
                                    existing.ProjectID = newFolders.ProjectID
                                    AND existing.FolderPath = newFolders.FolderPath
                                    AND existing.FolderName = newFolders.FolderName COLLATE NOCASE
                            )
                    ;";

                // This parameter list is shared by the insert and both updates, so all three write
                // the same timestamp.
                parameter = new List<DataParameter>
                {
                    new DataParameter { Key = "$projectID", Value = projectData.ProjectID },
                    new DataParameter { Key = "$createDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                };
                requests.Add(new DataRequest(query, parameter));

                // Matches case-insensitively on the name and changes a row only if its casing
                // differs or it was Deleted: a stored "reports" marked Deleted next to "Reports"
                // on disk is renamed to "Reports" and set Active.
                query = @"
                    UPDATE
                        zp_Projects_Folders
                    SET
                        FolderName = new.Foldername,
                        Status = 'Active',
                        ModifyDate = $createDate,
                        UserModified = 1
                    FROM
                        zp_Projects_FullCheck_Folders AS new
                    WHERE
                        zp_Projects_Folders.ProjectID = new.ProjectID
                        AND zp_Projects_Folders.FolderPath = new.FolderPath
                        AND zp_Projects_Folders.FolderName = new.FolderName COLLATE NOCASE
                        AND
                            (
                                zp_Projects_Folders.FolderName <> new.FolderName
                                OR
                                zp_Projects_Folders.Status = 'Deleted'
                            )
                        AND zp_Projects_Folders.ProjectID = $projectID
                    ;";

                requests.Add(new DataRequest(query, parameter));

                // Marks stored folders with no staged counterpart as Deleted, never touching the
                // root row with empty FolderPath and FolderName; rows already Deleted are skipped
                // so their ModifyDate keeps the time of the first deletion.
                query = @"
                    UPDATE
                        zp_Projects_Folders
                    SET
                        Status = 'Deleted',
                        ModifyDate = $createDate,
                        UserModified = 1
                    WHERE
                        FolderID IN
                            (
                                SELECT
                                    existing.FolderID
                                FROM
                                    zp_Projects_Folders AS existing
                                WHERE
                                    existing.ProjectID = $projectID
                                    AND NOT EXISTS
                                        (
                                            SELECT
                                                1
                                            FROM
                                                zp_Projects_FullCheck_Folders AS newFolders
                                            WHERE
                                                existing.ProjectID = newFolders.ProjectID
                                                AND existing.FolderPath = newFolders.FolderPath
                                                AND existing.FolderName = newFolders.FolderName COLLATE NOCASE
                                        )
                                    AND NOT
                                        (
                                            existing.FolderPath = ''
                                            AND existing.FolderName = ''
                                        )
                            )
                        AND Status <> 'Deleted'
                    ;";

                requests.Add(new DataRequest(query, parameter));
                // Runs after every request is queued, in the order they were added.
                dataAccessor.Execute(requests);
            }
            catch
            {
                throw;
            }
        }
    }
}
