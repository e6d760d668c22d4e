/*
 * Turns the path of a removed file into one update request that marks its row Deleted instead of
 * removing it. The path is made relative to the project's LocalPath by the injected
 * IGetRelativePath, then split into a folder path and a file name. The folder path is matched
 * against folder rows whose FolderPath and FolderName are joined with the platform separator.
 * Nothing runs here: the caller executes the returned list, and an empty list means no database
 * change.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using ZenvoLix;
using LorraLix.DataAccess;
using LorraLix.Models;
using GalroRel.Models;

namespace GalroRel.FileWatching
{
    internal class DataRequestDeleteFile : IDataRequestDeleteFile
    {
        /// <summary>
        /// Set once by the constructor and used only to turn the absolute file path into one
        /// relative to LocalPath.
        /// </summary>
        private IGetRelativePath getRelativePath;

        public DataRequestDeleteFile(IGetRelativePath _getRelativePath)
        {
            getRelativePath = _getRelativePath;
        }

        /// <summary>
        /// Builds an update that soft-deletes the matching file row. Rows already marked Deleted
        /// keep their original ModifyDate.
        /// </summary>
        public List<DataRequest> GenerateRequests(ProjectData projectData, string filePath)
        {
            try
            {
                // With a '/' separator, a relative path "A/B/x.txt" gives "A/B", which matches the
                // row with FolderPath "A" and FolderName "B". A file directly under LocalPath
                // gives "", which matches only the root row that has an empty FolderPath and an
                // empty FolderName.
                string? folderPath = Path.GetDirectoryName(getRelativePath.GetPath(filePath, projectData.LocalPath));
                // A null folder path means the file cannot be placed in the folder tree, so
                // nothing is deleted.
                if (folderPath == null)
                {
                    return new List<DataRequest>();
                }

                // Matches the folder and the file name ignoring case, in the same way as
                // DataRequestCreateFile, so a file added there is found here.
                string updateFileQuery = @"
                    UPDATE
                        zp_Projects_Files
                    SET
                        Status = 'Deleted',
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
                                    AND files.Status <> 'Deleted'
                            )
                    ;";

                // The file name is the last segment of the absolute path, which is the same as the
                // last segment of the relative path. $modifiedDate is the current UTC time in the
                // same millisecond format used for the other timestamps.
                List<DataParameter> parameter = new List<DataParameter>
                {
                    new DataParameter { Key = "$projectID", Value = projectData.ProjectID },
                    new DataParameter { Key = "$folderPath", Value = folderPath },
                    new DataParameter { Key = "$fileName", Value = Path.GetFileName(filePath) },
                    new DataParameter { Key = "$modifiedDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") }
                };

                return new List<DataRequest>() { new DataRequest(updateFileQuery, parameter) };
            }
            catch
            {
                // Exceptions, for example from GetPath, reach the caller unchanged, and no request
                // is returned.
                throw;
            }
        }
    }
}
