/*
 * Rewrites an existing file row with one UPDATE sent through the injected data accessor. The row
 * is found by project, by the folder's rebuilt full path and by file name, all compared ignoring
 * case. The file's status is not checked, so a row soft-deleted by the hierarchy deleter still
 * matches and becomes Active again. When nothing matches, no row changes and the statement raises
 * no error, so this never creates a row. Every matching row is rewritten.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.ProjectData
{
    /// <summary>
    /// Rewrites the record of a file that already exists in a project folder and marks it Active
    /// again, which also revives deleted rows.
    /// </summary>
    internal class ProjectFileUpdater : IProjectFileUpdater
    {

        #region Private Attributes

        /// <summary>
        /// Set only in the constructor and used for the single Execute call in Update.
        /// </summary>
        private IDataAccessor dataAccessor;

        #endregion

        #region Constructor

        /// <summary>
        /// No null check is made here. A null accessor fails with a NullReferenceException at the
        /// Execute call in Update.
        /// </summary>
        public ProjectFileUpdater(IDataAccessor _dataAccessor)
        {

            dataAccessor = _dataAccessor;

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The filePath argument is the full folder path, matched the same way as in
        /// ProjectFileCreator.
        /// </summary>
        public void Update(TransferDataModel transferData, string filePath, string fileName, string fileSize, string modifyDate, string userModified) {

            // Here LastSyncDownDate is set when userModified is "0", the same condition used by the
            // creator; the value is bound as text, so it is compared with the text '0'.
            string query = @"
                UPDATE
                    zp_Projects_Files                                        
                SET
                    FileName = $fileName,
                    FileSize = $fileSize,
                    Status = 'Active',
                    FileModifyDate = $fileModifiedDate,
                    ModifyDate = $syncDate,
                    UserModified = $userModified,
                    LastSyncDownDate = CASE
                                            WHEN $userModified = '0' THEN
                                                $fileModifiedDate
                                            ELSE
                                                NULL
                                            END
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
                                            UPPER(folders.FolderPath) || '" + Path.DirectorySeparatorChar.ToString() + @"' || UPPER(folders.FolderName)
                                        END = UPPER($folderPath)
                                AND UPPER(files.FileName) = UPPER($fileName)
                        )
                ;";

            // $fileModifiedDate is fed modifyDate and fills FileModifyDate. Example: userModified
            // "0" sets LastSyncDownDate to that date, while "5" sets it to NULL, clearing any
            // earlier value. $syncDate only updates ModifyDate. CreateDate and UserCreated are
            // left as the creator set them. FileName is overwritten with the given spelling, so a
            // name that differs only in letter case replaces the stored casing.
            List<DataParameter> parameterList = [
                new DataParameter()
                {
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
                    Key = "$fileModifiedDate",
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

                // Only this one request goes to Execute; the name match is case-insensitive, so
                // "REPORT.TXT" finds a row stored as "report.txt".
                dataAccessor.Execute([
                    new DataRequest(
                        query: query,
                        parameters: parameterList)
                ]);

            }
            catch {

                // The bare throw rethrows the original exception with its stack trace, so Execute
                // failures reach the caller of Update unchanged.
                throw;

            }

        }

        #endregion

    }
}
