/*
 * Adds one file row for a project folder in a single INSERT ... SELECT, sent through the injected
 * data accessor. The target folder is found by rebuilding each folder's full path and comparing it
 * with the given path, ignoring case. The file name is checked the same way against the folder's
 * existing files. When the folder already has that name, in any letter case, the statement inserts
 * nothing, so repeating a call never adds a second row. A missing folder also gives zero rows
 * inside the statement rather than an exception.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.ProjectData
{
    /// <summary>
    /// Adds a file record under an existing project folder, matching the folder path and file name
    /// case-insensitively.
    /// </summary>
    internal class ProjectFileCreator : IProjectFileCreator
    {

        #region Private Attributes

        /// <summary>
        /// Set only in the constructor and used for the single Execute call in Create.
        /// </summary>
        private IDataAccessor dataAccessor;

        #endregion

        #region Constructor

        /// <summary>
        /// The accessor is stored without a null check. A null accessor therefore fails only later,
        /// with a NullReferenceException when Create calls Execute.
        /// </summary>
        public ProjectFileCreator(IDataAccessor _dataAccessor)
        {

            dataAccessor = _dataAccessor;

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The filePath argument is the full folder path, joined from FolderPath and FolderName,
        /// not the path of the file itself.
        /// </summary>
        public void Create(TransferDataModel transferData, string filePath, string fileName, string fileSize, string modifyDate, string userModified) {

            // The INSERT selects from folders, so when no folder matches $folderPath, no row is
            // inserted and no error is raised.
            string query = @"
                INSERT INTO zp_Projects_Files (ProjectID, FolderID, FileName, FileSize, Status, FileModifyDate, CreateDate, UserCreated, ModifyDate, UserModified, LastSyncDownDate)
                SELECT
                    folders.ProjectID,
                    folders.FolderID,
                    $fileName,
                    $fileSize,
                    'Active',
                    $fileCreateDate,
                    $syncDate,
                    $userModified,
                    $syncDate,
                    $userModified,
                    CASE
                        WHEN $userModified = '0' THEN
                            $fileCreateDate
                        ELSE
                            NULL
                        END
                FROM
                    zp_Projects_Folders AS folders
                WHERE
                    folders.ProjectID = $projectID
                    AND 
                        CASE
                            WHEN folders.FolderPath = '' THEN
                                UPPER(folders.FolderName)
                            ELSE
                                UPPER(folders.FolderPath) || '" + Path.DirectorySeparatorChar.ToString() + @"' || UPPER(folders.FolderName)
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

            // Path match example on a system whose separator is a backslash: FolderPath "Docs" and
            // FolderName "Reports" rebuild to "DOCS\REPORTS". This equals UPPER("docs\reports"). A
            // root folder with FolderPath '' compares its name alone, so filePath "Docs" matches
            // it.
            List<DataParameter> parameterList = [
                new DataParameter()
                {
                    // $syncDate fills both CreateDate and ModifyDate, so every row inserted in one
                    // transfer carries the transfer start date. $fileCreateDate is fed modifyDate,
                    // which fills FileModifyDate. It also fills LastSyncDownDate when userModified
                    // is "0"; otherwise LastSyncDownDate is NULL.
                    Key = "$projectID",
                    Value = transferData.ProjectID
                },
                new DataParameter()
                {
                    Key = "$folderPath",
                    Value = filePath
                },
                new DataParameter()
                {
                    Key = "$fileName",
                    Value = fileName
                },
                new DataParameter()
                {
                    Key = "$fileSize",
                    Value = fileSize
                },
                new DataParameter()
                {
                    Key = "$fileCreateDate",
                    Value = modifyDate
                },
                new DataParameter()
                {
                    Key = "$syncDate",
                    Value = transferData.TransferStartDate
                },
                new DataParameter()
                {
                    Key = "$userModified",
                    Value = userModified
                }
            ];

            try
            {

                // Execute takes a list of requests; only this one request is sent here.
                dataAccessor.Execute([
                    new DataRequest(
                        query: query,
                        parameters: parameterList)
                ]);

            }
            catch {

                // The bare throw rethrows the original exception with its stack trace. Any failure
                // from Execute reaches the caller of Create unchanged.
                throw;

            }

        }

        #endregion

    }
}
