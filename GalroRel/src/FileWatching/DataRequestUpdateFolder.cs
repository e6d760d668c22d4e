/*
 * Produces two SQLite requests for one folder that share a single parameter list. The first
 * inserts the folder row as Active, but only if no row with the same project, path and
 * case-insensitive name exists. The second sets the folder's name casing and the requested status.
 * The project-relative path is split at its last separator into a parent path, which is stored
 * upper case, and a folder name, which keeps its given case.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching
{
    /// <summary>
    /// Create the database folder and update database folder object for a folder
    /// </summary>
    internal class DataRequestUpdateFolder : IDataRequestUpdateFolder
    {
        private readonly IGetRelativePath getRelativePath;

        public DataRequestUpdateFolder(IGetRelativePath _getRelativePath)
        {
            getRelativePath = _getRelativePath;
        }
        public List<DataRequest> GenerateRequests(ProjectData projectData, string fullFolderPath, string status)
        {
            string localPath = getRelativePath.GetPath(fullFolderPath, projectData.LocalPath);
            // Example: Docs\Sub\Deep splits into path Docs\Sub, stored as DOCS\SUB, and name Deep.
            // A single-level Docs gets path "", and the project root itself gives an empty path
            // and an empty name.
            int lastSlash = localPath.LastIndexOf(Path.DirectorySeparatorChar);

            string folderPath = "";
            string folderName = "";

            //--It's a folder two or more levels below the root
            if (lastSlash != -1)
            {
                folderPath = localPath.Substring(0, lastSlash);
                folderName = localPath.Substring(lastSlash + 1, localPath.Length - (lastSlash + 1));
            }

            //--It's a folder one level below the root
            else if (localPath != "")
            {
                folderName = localPath;
            }

            //--Create the folder if it doesn't exist yet
            string deleteQuery = @"
                INSERT INTO zp_Projects_Folders (ProjectID, FolderPath, FolderName, Status, CreateDate, UserCreated, ModifyDate, UserModified)
                SELECT
                    $projectID,
                    UPPER($folderPath),
                    $folderName,
                    'Active',
                    $createDate,
                    1,
                    $createDate,
                    1
                WHERE
                    NOT EXISTS
                        (
                            SELECT
                                1
                            FROM
                                zp_Projects_Folders
                            WHERE
                                ProjectID = $projectID
                                AND FolderPath = UPPER($folderPath)
                                AND UPPER(FolderName) = UPPER($folderName)
                        )
                ;";


            // COLLATE BINARY makes the name test case-sensitive, so a folder renamed only in
            // letter case, such as Sub to SUB, still gets its FolderName updated. The row itself
            // is found by the case-insensitive match. Rows already matching in both name and
            // status are skipped, which leaves their ModifyDate alone.
            string updateDealFolderQuery = @"
                UPDATE
                    zp_Projects_Folders
                SET
                    FolderName = $folderName,
                    Status = $status,
                    ModifyDate = $createDate,
                    UserModified = 1
                WHERE
                    ProjectID = $projectID
                    AND FolderPath = UPPER($folderPath)
                    AND UPPER(FolderName) = UPPER($folderName)
                    AND
                        (
                            FolderName <> $folderName COLLATE BINARY
                            OR
                            Status <> $status
                        )
                ;";

            List<DataParameter> parameters = new List<DataParameter> {
                new DataParameter()
                    {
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

            // The insert is listed first, so a newly created row, which starts as Active, is then
            // given the requested status by the update.
            return new List<DataRequest>
            {
                new DataRequest(deleteQuery, parameters, null),
                new DataRequest(updateDealFolderQuery, parameters, null)
            };
        }
    }
}
