/*
 * Scans every file under the project's local folder and records it in the
 * zp_Projects_FullCheck_Files staging table. Each file gets its name, size, UTC write time and its
 * directory split into a parent path and a last folder name. SQL statements appended after the
 * scan drop staged rows for exclusions, for names ending in a space, and for folders absent from
 * zp_Projects_FullCheck_Folders. Staged rows are then linked to server rows in zp_Projects_Files.
 * From that link the code inserts new files, refreshes changed or revived ones and marks unseen
 * ones Deleted. All statements go to the data accessor in one call, so the database is touched
 * only after the whole scan succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorraLix.DataAccess;
using LorraLix.Logging;
using GalroRel.Models;

namespace GalroRel.FullChecking
{
    
	/// <summary>
	/// Records every file under the project folder, removes excluded and orphaned entries, then
	/// applies new, changed and deleted files to the project file table.
	/// </summary>
	internal class FullCheckFiles : IFullCheckFiles
	{
		//external instance
		private IDataAccessor _dataAccessor;
		/// <summary>
		/// Both dependencies come in through the constructor: the accessor runs the final batch and
		/// the logger only reports per-file failures during the scan.
		/// </summary>
		private ILogger _logger;


		//
		// Construction
		//
		public FullCheckFiles
		(
			IDataAccessor _dataAccessor,
			ILogger _logger
		)
		{
			// The constructor parameters share the field names, so the this qualifier is what
			// makes these assignments reach the fields rather than the parameters themselves.
			this._dataAccessor = _dataAccessor;
			// Nothing checks for null here; a null logger would only surface when a per-file error
			// is logged, and that call sits inside an empty catch.
			this._logger = _logger;
		}
		
		
		//
		// interface IFullCheckFiles implementation
		//
		public void Process(ProjectData projectData)
		{
            // Any exception not handled per file, such as Directory.GetFiles failing on a missing
            // LocalPath, leaves Process before Execute is reached, so no statement of the batch
            // runs at all.
            try
            {
                //read all files
                List<string> fileList = Directory.GetFiles(projectData.LocalPath, "*", SearchOption.AllDirectories).ToList();
                //sql
                string query =
                    """

                                    INSERT INTO zp_Projects_FullCheck_Files (ProjectID, FileName, FileSize, FolderPath, FolderName, ModifyDate)
                                    VALUES
                                        (
                                            $projectID,
                                            $fileName,
                                            $fileSize,
                                            UPPER($folderPath),
                                            $folderName,
                                            $modifyDate
                                        )
                                    ;
                    """;
                // Holds a fresh parameter list per scanned file inside the loop; after the loop it
                // is reassigned once to the project-and-timestamp list shared by every remaining
                // statement.
                List<DataParameter> dataParameters;
                // Statements accumulate here in the order they must run; the insert statements for
                // files come first, followed by the cleanup and merge steps appended after the
                // loop.
                List<DataRequest> requests = new List<DataRequest>();
                // Each path from the recursive listing becomes one insert request, so a project
                // with 500 files adds 500 inserts ahead of the cleanup and merge statements.
                foreach (string localFile in fileList)
                {
                    // Failures are contained per file so that one unreadable entry does not
                    // abandon the rest of the scan; only the two exception types caught below are
                    // contained this way.
                    try
                    {
                        //file
                        FileInfo fileInfo = new FileInfo(localFile);
                        //ensure folder
                        if (fileInfo.Directory == null)
                        {
                            // Files without a parent directory are skipped.
                            continue;
                        }
                        //paths
                        string folderPath = "";
                        // Both values stay empty for a file directly in LocalPath; the
                        // orphan-cleanup step treats an empty path plus an empty name as a root
                        // file and keeps it.
                        string folderName = "";
                        //ensure root folder
                        if (fileInfo.Directory.FullName != projectData.LocalPath)
                        {
                            //relative path
                            string relativeFullPath = fileInfo.Directory.FullName[(projectData.LocalPath.Length + 1)..];
                            //separator
                            int separatorIndex = relativeFullPath.LastIndexOf(Path.DirectorySeparatorChar);
                            // The slice above assumes the directory name starts with LocalPath
                            // followed by exactly one separator. For example, with LocalPath
                            // C:\proj and directory C:\proj\a\b\c, the relative path is a\b\c, so
                            // folderPath is a\b and folderName is c.
                            if (separatorIndex == -1)
                            {
                                // No separator means the file is one level deep: for C:\proj\a the
                                // relative path is a, giving folderPath empty and folderName a.
                                folderName = relativeFullPath;
                            }
                            else
                            {
                                //folder path
                                folderPath = relativeFullPath[..separatorIndex];
                                //folder name
                                folderName = relativeFullPath[(separatorIndex + 1)..];
                            }
                        }
                        // Keys must match the $ placeholders in the insert text. The size is sent
                        // as text, and the write time is UTC formatted to milliseconds. Only
                        // folderPath is uppercased, by the SQL, while fileName and folderName keep
                        // their original case for the later comparisons.
                        dataParameters =
                        [
                            new DataParameter() { Key = "$projectID", Value = projectData.ProjectID },
                            new DataParameter() { Key = "$fileName", Value = fileInfo.Name },
                            new DataParameter() { Key = "$fileSize", Value = fileInfo.Length.ToString() },
                            new DataParameter() { Key = "$folderPath", Value = folderPath },
                            new DataParameter() { Key = "$folderName", Value = folderName },
                            new DataParameter() { Key = "$modifyDate", Value = fileInfo.LastWriteTimeUtc.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                        ];
                        // Every file shares the same insert text and differs only in its parameter
                        // list.
                        requests.Add(new DataRequest(query, dataParameters));
                    }
                    catch (FileNotFoundException)
                    {
                        // FileNotFoundException can arise when the file vanishes between the
                        // directory listing and reading its length; the file is then left out of
                        // the staging table.
                        try
                        {
                            // The logger call is wrapped in its own try so that a logging failure
                            // cannot stop the scan; the file is skipped either way.
                            _logger.Log("Error - Full checking files. File not found. " + localFile);
                        }
                        catch
                        {
                            
                        }
                    }
                    catch (PathTooLongException)
                    {
                        // PathTooLongException also skips only this file, with the same guarded
                        // logging.
                        try
                        {
                            // As above, any exception thrown by the logger itself is discarded.
                            _logger.Log("Error - Full checking files. Path too long. " + localFile);
                        }
                        catch
                        {
                            
                        }
                    }
                }
                // Drops files under an excluded folder, with a matching extension ending, or at an
                // excluded relative path; an empty or null rule never matches.
                query =
                $"""

                                DELETE
                                FROM
                                    zp_Projects_FullCheck_Files
                                WHERE
                                    FullCheckFileID IN 
                                        (
                                            SELECT
                                                files.FullCheckFileID
                                            FROM
                                                zp_Projects_FullCheck_Files AS files
                                                INNER JOIN zp_Projects_Exclusions AS exclusions
                                                    ON files.ProjectID = exclusions.ProjectID
                                                    AND
                                                        (
                                                            (
                                                                files.FolderPath LIKE exclusions.ExcludedFolder || '{Path.DirectorySeparatorChar.ToString()}' || '%'
                                                                AND IFNULL(exclusions.ExcludedFolder, '') <> ''
                                                            )
                                                            OR 
                                                            (
                                                                files.FileName LIKE '%' || exclusions.ExcludedExtension
                                                                AND IFNULL(exclusions.ExcludedExtension, '') <> ''
                                                            )
                                                            OR
                                                            (
                                                                CASE
                                                                    WHEN files.FolderPath = '' AND files.FolderName = '' THEN
                                                                        files.FileName
                                                                    WHEN files.FolderPath = '' THEN
                                                                        files.FolderName || '{Path.DirectorySeparatorChar.ToString()}' || files.FileName
                                                                    ELSE
                                                                        files.FolderPath || '{Path.DirectorySeparatorChar.ToString()}' || files.FolderName || '{Path.DirectorySeparatorChar.ToString()}' || files.FileName
                                                                    END = exclusions.ExcludedFile
                                                                AND IFNULL(exclusions.ExcludedFile, '') <> ''
                                                            )
                                                        )
                                            WHERE
                                                files.ProjectID = $projectID
                                        )
                                ;
                """;
                // One parameter list serves all following statements. $createDate is read once, so
                // every row inserted or modified by this run carries the same timestamp.
                dataParameters =
                [
                    new DataParameter() { Key = "$projectID", Value = projectData.ProjectID },
                    new DataParameter() { Key = "$createDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                ];
                // Exclusions are applied before any merge, so excluded files are never linked,
                // inserted or counted as present on the server side.
                requests.Add(new DataRequest(query, dataParameters));
                // Drops entries whose file name or folder ends in a space. The backslash here is
                // literal, not the platform separator.
                query =
                    """

                                    DELETE
                                    FROM
                                        zp_Projects_FullCheck_Files
                                    WHERE
                                        ProjectID = $projectID
                                        AND
                                            (
                                                FileName LIKE '% '
                                                OR
                                                FolderPath LIKE '% '
                                                OR
                                                FolderPath LIKE '% ' || '\' || '%'
                                            )
                                ;
                    """;
                // The trailing-space check runs after exclusions but still before the folder check
                // and all merge steps.
                requests.Add(new DataRequest(query, dataParameters));
                // Keeps only files whose folder survived the folder scan, plus root files.
                query =
                    """

                                    DELETE
                                    FROM
                                        zp_Projects_FullCheck_Files
                                    WHERE
                                        FullCheckFileID NOT IN
                                            (
                                                SELECT
                                                    files.FullCheckFileID
                                                FROM
                                                    zp_Projects_FullCheck_Files AS files
                                                    INNER JOIN zp_Projects_FullCheck_Folders AS folders
                                                        ON 
                                                            (
                                                                files.FolderPath = folders.FolderPath
                                                                AND files.FolderName = folders.FolderName
                                                            )
                                                            OR
                                                            (
                                                                files.FolderPath = ''
                                                                AND files.FolderName = ''
                                                            )
                                                WHERE
                                                    files.ProjectID = $projectID
                                            )
                                    AND ProjectID = $projectID
                                    ;
                    """;
                // Because the join is inner, an empty zp_Projects_FullCheck_Folders yields no
                // matches. In that case every staged file for the project is deleted, root files
                // included, since the root branch only applies when at least one folder row
                // exists.
                requests.Add(new DataRequest(query, dataParameters));
                //handle new existing files - merge
                query =
                    """

                                    UPDATE
                                        zp_Projects_FullCheck_Files
                                    SET
                                        FileID = files.FileID
                                    FROM
                                        zp_Projects_Files AS files
                                        INNER JOIN zp_Projects_Folders AS folders
                                            ON files.FolderID = folders.FolderID
                                    WHERE
                                        zp_Projects_FullCheck_Files.ProjectID = $projectID
                                        AND zp_Projects_FullCheck_Files.ProjectID = folders.ProjectID
                                        AND zp_Projects_FullCheck_Files.FileName = files.FileName COLLATE NOCASE
                                        AND zp_Projects_FullCheck_Files.FolderPath = folders.FolderPath
                                        AND zp_Projects_FullCheck_Files.FolderName = folders.FolderName
                                    ;
                    """;
                // This first link must run before the insert below: rows that match an existing
                // server file get a FileID here and are therefore not inserted again. File names
                // match ignoring case, but folder path and name must match exactly.
                requests.Add(new DataRequest(query, dataParameters));
                //handle new files - server
                query =
                    """

                                    INSERT INTO zp_Projects_Files (ProjectID, FolderID, FileName, FileSize, Status, FileModifyDate, CreateDate, UserCreated, ModifyDate, UserModified)
                                    SELECT
                                        folders.ProjectID,
                                        folders.FolderID,
                                        physicalFiles.FileName,
                                        physicalFiles.FileSize,
                                        'Active',
                                        physicalFiles.ModifyDate,
                                        $createDate,
                                        1,
                                        $createDate,
                                        1
                                    FROM
                                        zp_Projects_FullCheck_Files AS physicalFiles
                                        INNER JOIN zp_Projects_Folders AS folders
                                            ON folders.ProjectID = physicalFiles.ProjectID
                                            AND folders.FolderPath = physicalFiles.FolderPath
                                            AND folders.FolderName = physicalFiles.FolderName
                                    WHERE
                                        physicalFiles.ProjectID = $projectID
                                        AND physicalFiles.FileID IS NULL
                                    ;
                    """;
                // Only staged rows still without a FileID are inserted, and only when a server
                // folder row with the same path and name exists. A staged file whose folder has no
                // zp_Projects_Folders row is not added. New rows are Active, and the user columns
                // are set to 1.
                requests.Add(new DataRequest(query, dataParameters));
                //handle existing modified files - server
                query =
                    """

                                    UPDATE
                                        zp_Projects_Files
                                    SET
                                        FileName = files.FileName,
                                        FileSize = files.FileSize,
                                        Status = 'Active',
                                        FileModifyDate = files.ModifyDate,
                                        ModifyDate = $createDate,
                                        UserModified = 1
                                    FROM
                                        zp_Projects_FullCheck_Files AS files        
                                    WHERE
                                        files.ProjectID = $projectID
                                        AND files.FileID = zp_Projects_Files.FileID
                                        AND
                                            (
                                                files.ModifyDate <> zp_Projects_Files.FileModifyDate
                                                OR
                                                files.FileName <> zp_Projects_Files.FileName
                                                OR
                                                zp_Projects_Files.Status = 'Deleted'
                                            )
                                    ;
                    """;
                // A linked server row is rewritten when the stored write-time text differs, when
                // the name differs only in case (for example Readme.txt staged against
                // README.txt), or when it was Deleted and is now back. Its size is refreshed only
                // when one of those conditions holds.
                requests.Add(new DataRequest(query, dataParameters));
                //handle existing files - merge
                query =
                    """

                                    UPDATE
                                        zp_Projects_FullCheck_Files
                                    SET
                                        FileID = files.FileID
                                    FROM
                                        zp_Projects_Files AS files
                                        INNER JOIN zp_Projects_Folders AS folders
                                            ON files.FolderID = folders.FolderID
                                    WHERE
                                        zp_Projects_FullCheck_Files.FileID IS NULL
                                        AND zp_Projects_FullCheck_Files.ProjectID = $projectID
                                        AND zp_Projects_FullCheck_Files.ProjectID = folders.ProjectID
                                        AND zp_Projects_FullCheck_Files.FileName = files.FileName COLLATE NOCASE
                                        AND zp_Projects_FullCheck_Files.FolderPath = folders.FolderPath
                                        AND zp_Projects_FullCheck_Files.FolderName = folders.FolderName
                                    ;
                    """;
                // This second link gives FileIDs to the rows just inserted, limited to rows still
                // null. It must precede the delete-marking step, which reads the staged FileIDs to
                // decide which server files are still present.
                requests.Add(new DataRequest(query, dataParameters));
                //handle existing deleted files - server
                query =
                    """

                                    UPDATE
                                        zp_Projects_Files
                                    SET
                                        Status = 'Deleted',
                                        ModifyDate = $createDate,
                                        UserModified = 1
                                    WHERE
                                        FileID NOT IN
                                            (
                                                SELECT
                                                    FileID
                                                FROM
                                                    zp_Projects_FullCheck_Files AS physicalFiles
                                                WHERE
                                                    physicalFiles.ProjectID = $projectID
                                            )
                                        AND FolderID IN
                                            (
                                                SELECT
                                                    FolderID
                                                FROM
                                                    zp_Projects_Folders
                                                WHERE
                                                    ProjectID = $projectID
                                            )
                                        AND Status <> 'Deleted'
                                    ;
                    """;
                // Server files in any of the project's folders whose FileID is not among the
                // staged rows are marked Deleted. Rows already Deleted are left untouched, so
                // their ModifyDate keeps its earlier value.
                requests.Add(new DataRequest(query, dataParameters));
                // All steps run as one batch in list order; that order carries the logic above.
                _dataAccessor.Execute(requests, "");
            }
            catch
            {
                // The bare rethrow keeps the original stack trace and exception type, so callers
                // see the same error as if no catch existed.
                throw;
            }
        }
	}

}
