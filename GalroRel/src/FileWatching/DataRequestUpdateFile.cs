/*
 * Builds one SQLite update that refreshes a file's stored name, size and modify date and marks it
 * Active. It does so only when the recorded modify date differs from the one given or the file is
 * marked Deleted. The file row is found through its folder: the folder's stored path and name,
 * joined with the platform separator, must equal the file's relative directory, compared
 * case-insensitively.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching
{
    /// <summary>
    /// Update a file in the database, marking it as active
    /// </summary>
    internal class DataRequestUpdateFile : IDataRequestUpdateFile
    {
        private readonly IGetRelativePath getRelativePath;

        public DataRequestUpdateFile(IGetRelativePath _getRelativePath)
        {
            getRelativePath = _getRelativePath;
        }
        public List<DataRequest> GenerateRequests(ProjectData projectData, string filePath, DateTime modifyDate)
        {
            // Size stays "0" when the file cannot be read, for example if it was removed between
            // the event and this call.
            string fileSize = "0";
            try
            {
                FileInfo thisFileInfo = new FileInfo(filePath);

                Int64 thisFileSize = thisFileInfo.Length;
                fileSize = thisFileSize.ToString();
            }
            catch
            {
                //--Don't care
            }

            // Path.GetDirectoryName yields null for a root or null path, and "" for a file
            // directly in the project root. With "", the query matches only a folder row whose
            // path and name are both empty. Example with a backslash separator: relative path
            // Docs\Sub\a.txt gives folderPath Docs\Sub, which matches a folder row with path DOCS
            // and name Sub.
            string? folderPath = Path.GetDirectoryName(getRelativePath.GetPath(filePath, projectData.LocalPath));

            //--Path has no file name...not really possible
            if (folderPath == null)
            {
                return new List<DataRequest>();
            }

            // The separator is spliced into the SQL text when the string is built, so stored
            // folder paths must use the running platform's separator. A row is left untouched when
            // its modify date already equals the given one and it is not Deleted, so repeated
            // events for an unchanged file change nothing.
            string query = @"
                UPDATE
                    zp_Projects_Files                                        
                SET
                    FileName = $fileName,
                    FileSize = $fileSize,
                    Status = 'Active',
                    FileModifyDate = $fileModifiedDate,
                    ModifyDate = $modifiedDate,
                    UserModified = 1
                WHERE
                    FileID IN
                        (
                            SELECT
                                files.FileID
                            FROM
                                zp_Projects_Files AS files
                                INNER JOIN zp_Projects_Folders AS folders
                                    ON files.FolderID = folders.FolderID
                            WHERE
                                folders.ProjectID = $projectID
                                AND 
                                    CASE
                                        WHEN folders.FolderPath = '' THEN
                                            UPPER(folders.FolderName)
                                        ELSE
                                            UPPER(folders.FolderPath) || '" + Path.DirectorySeparatorChar + @"' || UPPER(folders.FolderName)
                                        END = UPPER($folderPath)
                                AND UPPER(files.FileName) = UPPER($fileName)
                                AND
                                (
                                    files.FileModifyDate <> $fileModifiedDate
                                    OR
                                    files.Status = 'Deleted'
                                )
                        )
                ;";

            // The modify date is sent as millisecond text, and the <> test compares it with the
            // stored value as written, so a different text form would count the file as changed.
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
                        Key = "$fileName",
                        Value = Path.GetFileName(filePath)
                    },
                new DataParameter()
                {
                    Key = "$fileSize",
                    Value = fileSize
                },
                new DataParameter()
                {
                    Key = "$fileModifiedDate",
                    Value = modifyDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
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
    }
}
