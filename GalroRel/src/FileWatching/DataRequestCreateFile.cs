/*
 * Builds, without running it, one SQL request that records a newly seen file under a folder
 * already stored for the project. The file size is read from disk. The folder is found by
 * rebuilding each stored folder's relative path and comparing it case-insensitively. The insert
 * adds nothing when no folder matches or when that folder already lists the file name in any
 * letter case. The caller gets the list back and decides when to execute it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorraLix.DataAccess;
using LorraLix.Models;
using GalroRel.Models;

namespace GalroRel.FileWatching
{
    internal class DataRequestCreateFile : IDataRequestCreateFile
    {
        private IGetRelativePath getRelativePath;

        public DataRequestCreateFile(IGetRelativePath _getRelativePath)
        {
            getRelativePath = _getRelativePath;
        }

        public List<DataRequest> GenerateRequests(ProjectData projectData, string filePath, DateTime modifyDate)
        {
            // Stays "0" when the file cannot be read, for example when it was removed again before
            // this runs, because any exception from FileInfo is swallowed.
            string size = "0";
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                long fileSizeAsLong = fileInfo.Length;
                size = fileSizeAsLong.ToString();
            }
            catch { } // Leave as is

            // A relative path with no folder part gives an empty string, which the query matches
            // only against a folder row whose FolderPath and FolderName are both empty; a null
            // result returns an empty list, so nothing is queued.
            string folderPath = Path.GetDirectoryName(getRelativePath.GetPath(filePath, projectData.LocalPath));
            if (folderPath == null)
            {
                return new List<DataRequest>();
            }

            // The WHERE rebuilds each folder's path: FolderPath "Docs" with FolderName "Reports"
            // becomes "DOCS\REPORTS" (platform separator) and equals UPPER of a folderPath
            // "Docs\Reports"; with no match the SELECT yields no rows and nothing is inserted.
            string insertFileQuery = @"
                INSERT INTO zp_Projects_Files (ProjectID, FolderID, FileName, FileSize, Status, FileModifyDate, CreateDate, UserCreated, ModifyDate, UserModified)
                SELECT
                    folders.ProjectID,
                    folders.FolderID,
                    $fileName,
                    $fileSize,
                    'Active',
                    $fileCreateDate,
                    $createDate,
                    1,
                    $createDate,
                    1
                FROM
                    zp_Projects_Folders AS folders
                WHERE
                    folders.ProjectID = $projectID
                    AND 
                        CASE
                            WHEN folders.FolderPath = '' THEN
                                UPPER(folders.FolderName)
                            ELSE
                                UPPER(folders.FolderPath) || '" + Path.DirectorySeparatorChar + @"' || UPPER(folders.FolderName)
                            END = UPPER($folderPath)
                    AND NOT EXISTS
                            (
                                SELECT
                                    1
                                FROM
                                    zp_Projects_Files AS files
                                WHERE
                                    files.FolderID = folders.FolderID
                                    AND UPPER(files.FileName) = UPPER($fileName)
                            )
                ;";

            List<DataParameter> parameter = new List<DataParameter>
            {
                new DataParameter { Key = "$projectID", Value = projectData.ProjectID },
                new DataParameter { Key = "$folderPath", Value = folderPath },
                new DataParameter { Key = "$fileName", Value = Path.GetFileName(filePath) },
                new DataParameter { Key = "$fileSize", Value = size },
                new DataParameter { Key = "$fileCreateDate", Value = modifyDate.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                new DataParameter { Key = "$createDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
            };
            return new List<DataRequest>() { new DataRequest(insertFileQuery, parameter) };
        }
    }
}
