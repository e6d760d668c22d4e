/*
 * Builds one SQLite update that sets a new status on every file in a folder and in all folders
 * beneath it, within one project. The folder's project-relative path is split into a parent path
 * and a name. The query then matches either that exact folder row or any folder whose full path
 * starts with the folder's full path plus a separator.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching
{
    /// <summary>
    /// Update the status of all files in a folder hierarchy in the database
    /// </summary>
    internal class DataRequestUpdateFileHierarchy : IDataRequestUpdateFileHierarchy
    {
        private readonly IGetRelativePath getRelativePath;

        public DataRequestUpdateFileHierarchy(IGetRelativePath _getRelativePath)
        {
            getRelativePath = _getRelativePath;
        }
        /// <summary>
        /// Files already holding the requested status are left out, so their ModifyDate is not
        /// rewritten, and any exception is rethrown unchanged.
        /// </summary>
        public List<DataRequest> GenerateRequests(ProjectData projectData, string parentPath, string status)
        {
            try
            {
                string localPath = getRelativePath.GetPath(parentPath, projectData.LocalPath);
                // The path is split at the last separator. Docs\Sub\Deep gives path Docs\Sub and
                // name Deep, Docs gives path "" and name Docs, and an empty relative path leaves
                // both empty.
                int lastSlash = localPath.LastIndexOf(Path.DirectorySeparatorChar);

                string folderPath = "";
                string folderName = "";

                //--The folder is two or more levels below the root
                if (lastSlash != -1)
                {
                    folderPath = localPath.Substring(0, lastSlash);
                    folderName = localPath.Substring(lastSlash + 1, localPath.Length - (lastSlash + 1));
                }

                //--The folder is one level below the root
                else if (localPath != "")
                {
                    folderName = localPath;
                }

                // The descendant test appends a separator to both sides, so Docs\Sub matches
                // Docs\Sub\Deep but not its sibling Docs\Subway. The REPLACE chain escapes '!'
                // first and then '%' and '_', so literal percent signs or underscores in names do
                // not act as LIKE wildcards; escaping '!' last would double the escapes just
                // added. Example: target Docs\Sub becomes pattern DOCS\SUB\%, and a folder row
                // with path DOCS\SUB and name Deep becomes DOCS\SUB\DEEP\, which matches.
                string query = @"
                    UPDATE
                        zp_Projects_Files
                    SET
                        Status = $status,
                        ModifyDate = $modifiedDate,
                        UserModified = 1
                    WHERE
                        FileID IN
                            (
                                SELECT
                                    files.FileID
                                FROM
                                    zp_Projects_Folders AS folders
                                    INNER JOIN zp_Projects_Files AS files
                                        ON files.FolderID = folders.FolderID
                                WHERE
                                    folders.ProjectID = $projectID
                                    AND files.Status <> $status
                                    AND
                                        (
                                            (
                                                folders.FolderPath = UPPER($folderPath)
                                                AND UPPER(folders.FolderName) = UPPER($folderName)
                                            )
                                            OR
                                                CASE
                                                    WHEN folders.FolderPath = '' THEN
                                                        UPPER(folders.FolderName)
                                                    ELSE
                                                        UPPER(folders.FolderPath) || '" + Path.DirectorySeparatorChar + @"' || UPPER(folders.FolderName)
                                                    END || '" + Path.DirectorySeparatorChar + @"' 
                                                LIKE
                                                    REPLACE(REPLACE(REPLACE(
                                                    CASE
                                                        WHEN $folderPath = '' THEN
                                                            UPPER($folderName)
                                                        ELSE
                                                            UPPER($folderPath) || '" + Path.DirectorySeparatorChar + @"' || UPPER($folderName)
                                                        END || '" + Path.DirectorySeparatorChar + @"', '!', '!!'), '%', '!%'), '_', '!_') || '%' ESCAPE '!'
                                        )
                            )
                    ;";

                // Path and name are passed as given and uppercased inside the query. The
                // exact-folder branch compares the stored FolderPath to UPPER($folderPath) without
                // uppercasing the column, so it depends on paths being stored in upper case, as
                // the folder insert request stores them.
                List<DataParameter> parameters = new List<DataParameter>
                {
                    new DataParameter()
                    {
                        Key = "$projectID",
                        Value = projectData.ProjectID
                    },
                    new DataParameter()
                    {
                        Key = "$folderPath",
                        Value = folderPath.ToString()
                    },
                    new DataParameter()
                    {
                        Key = "$folderName",
                        Value = folderName.ToString()
                    },
                    new DataParameter()
                    {
                        Key = "$status",
                        Value = status
                    },
                    new DataParameter()
                    {
                        Key = "$modifiedDate",
                        Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")
                    }
                };

                return new List<DataRequest>
                {
                    new DataRequest(query, parameters, null)
                };
            }
            catch
            {
                throw;
            }
        }
    }
}
