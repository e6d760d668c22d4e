/*
 * Soft-deletes one project file record in the local store. Rows of zp_Projects_Files whose folder
 * path and file name match are marked 'Deleted' rather than removed, and are stamped with the
 * transfer's start date. The project scope, the match and the new values all come from one
 * parameterised UPDATE sent through the injected data accessor.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Web;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.ProjectData
{
    internal class ProjectFileDeleter_Single : IProjectFileDeleter
    {

        #region Private Attributes

        private IDataAccessor dataAccessor;

        #endregion

        #region Constructor

        public ProjectFileDeleter_Single(IDataAccessor _dataAccessor)
        {

            dataAccessor = _dataAccessor;

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// folderPath must be the folder's full relative path, meaning the parent path, the
        /// separator, then the folder name. fileName is matched without regard to case, and if no
        /// row matches, the UPDATE changes nothing.
        /// </summary>
        public void Delete(TransferDataModel transferData, string folderPath, string fileName) {

            // For each folder row, the path is rebuilt as UPPER(FolderPath) + separator +
            // UPPER(FolderName), or as just the name when FolderPath is empty. For example, 'Docs'
            // and 'Specs' on Windows give 'DOCS\SPECS', which matches a $folderPath of
            // 'docs\specs'. The separator is the runtime's Path.DirectorySeparatorChar spliced
            // into the SQL text, so callers must use the same one. Every matching file in the
            // project is marked, including duplicates.
            string query = @"
                UPDATE
                    zp_Projects_Files
                SET
                    Status = 'Deleted',
                    ModifyDate = $syncDate,
                    UserModified = 0,
                    LastSyncDownDate = $syncDate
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

            // $syncDate is bound once but is used for both ModifyDate and LastSyncDownDate, so
            // both columns get the transfer start time.
            List<DataParameter> parameterList = [
                new DataParameter()
                {
                    Key = "$projectID",
                    Value = transferData.ProjectID
                },
                new DataParameter()
                {
                    Key = "$folderPath",
                    Value = folderPath
                },
                new DataParameter()
                {
                    Key = "$fileName",
                    Value = fileName
                },
                new DataParameter()
                {
                    Key = "$syncDate",
                    Value = transferData.TransferStartDate
                }
            ];

            try
            {

                dataAccessor.Execute([
                    new DataRequest(
                        query: query,
                        parameters: parameterList)
                ]);

            }
            catch {

                throw;

            }

        }

        #endregion

    }
}
