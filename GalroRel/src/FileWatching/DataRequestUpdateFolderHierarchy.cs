/*
 * Builds one parameterized SQL UPDATE that sets a status on a folder row and on every folder row
 * beneath it within a project. The folder is turned into a project-relative path through the
 * injected IGetRelativePath and split at its last directory separator into the parent path and the
 * name, which the rows store in separate columns. The query finds the folder itself by comparing
 * those two columns, and its descendants by rebuilding each row's full upper-case path and testing
 * it as a LIKE prefix. Nothing is executed here; the caller runs the returned request.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching
{
    /// <summary>
    /// Update the status of a folder and all folders below it in the database
    /// </summary>
    internal class DataRequestUpdateFolderHierarchy : IDataRequestUpdateFolderHierarchy
    {
        private readonly IGetRelativePath getRelativePath;

        public DataRequestUpdateFolderHierarchy(IGetRelativePath _getRelativePath)
        {
            getRelativePath = _getRelativePath;
        }
        /// <summary>
        /// Sets a status on a folder and on every folder whose path lies beneath it; rows already
        /// holding that status are not touched.
        /// </summary>
        public List<DataRequest> GenerateRequests(ProjectData projectData, string parentPath, string status)
        {
            try
            {
                string localPath = getRelativePath.GetPath(parentPath, projectData.LocalPath);
                // Only Path.DirectorySeparatorChar is searched for, so the relative path is split
                // only at that character.
                int lastSlash = localPath.LastIndexOf(Path.DirectorySeparatorChar);

                string folderPath = "";
                string folderName = "";

                //--It's a folder two or more levels below the root
                if (lastSlash != -1)
                {
                    // For "x\yy", lastSlash is 1, so folderPath is "x" and folderName is "yy".
                    folderPath = localPath.Substring(0, lastSlash);
                    folderName = localPath.Substring(lastSlash + 1, localPath.Length - (lastSlash + 1));
                }

                //--It's a folder one level below the root
                else if (localPath != "")
                {
                    // A path with no separator is a top-level folder, matched by an empty
                    // FolderPath; an empty localPath leaves both parts empty.
                    folderName = localPath;
                }

                // A trailing separator on both sides of the LIKE keeps sibling folders with a
                // shared prefix, such as "A\B" and "A\BC", from matching each other.
                string query = @"
                UPDATE
                    zp_Projects_Folders
                SET
                    Status = $status,
                    ModifyDate = $createDate,
                    UserModified = 1
                WHERE
                    ProjectID = $projectID
                    AND Status <> $status
                    AND
                        (
                            (
                                FolderPath = UPPER($folderPath)
                                AND UPPER(FolderName) = UPPER($folderName)
                            )
                            OR
                                CASE
                                    WHEN FolderPath = '' THEN
                                        UPPER(FolderName)
                                    ELSE
                                        UPPER(FolderPath) || '" + Path.DirectorySeparatorChar + @"' || UPPER(FolderName)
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
            ;";

                // In the query, '!', '%' and '_' in the built prefix are escaped with '!', so
                // folder names holding wildcard characters match literally, and the appended '%'
                // accepts any deeper path. The exact match compares stored FolderPath unchanged
                // with the uppercased parameter, so it hits only when the stored path is upper
                // case.
                List<DataParameter> parameters = new List<DataParameter> {
                    new DataParameter()
                    {
                        // The date below is taken once, so every folder changed by this request
                        // gets the same ModifyDate; rows already at the status keep their old
                        // date.
                        Key = "$projectID",
                        Value = projectData.ProjectID
                    },
                    new DataParameter()
                    {
                        Key = "$folderPath",
                        Value = folderPath
                    },
                    new DataParameter()
                    {
                        Key = "$folderName",
                        Value = folderName
                    },
                    new DataParameter()
                    {
                        Key = "$createDate",
                        Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")
                    },
                    new DataParameter()
                    {
                        Key = "$status",
                        Value = status
                    }
                };

                return new List<DataRequest>
                {
                    new DataRequest(query, parameters, null)
                };
            }
            catch
            {
                // Rethrowing with a bare throw keeps the original stack trace.
                throw;
            }
        }
    }
}
