/*
 * Soft-deletes the file rows of a whole folder subtree with one UPDATE sent through the injected
 * data accessor. A subquery collects the IDs of files that are not yet deleted and sit either in
 * the named folder or in any folder whose full path lies beneath it. Those rows keep existing:
 * Status becomes 'Deleted', ModifyDate and LastSyncDownDate take the transfer start date, and
 * UserModified is set to 0. Because already-deleted files are excluded, a second call leaves their
 * earlier dates untouched. Folder rows themselves are not changed.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Web;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.ProjectData
{
    /// <summary>
    /// Marks as deleted every file in a folder and in all of its subfolders within the project.
    /// </summary>
    internal class ProjectFileDeleter_Hierarchy : IProjectFileDeleter
    {

        #region Private Attributes

        /// <summary>
        /// Set only in the constructor and used for the single Execute call in Delete.
        /// </summary>
        private IDataAccessor dataAccessor;

        #endregion

        #region Constructor

        /// <summary>
        /// The accessor is stored without a null check. A null value shows up as a
        /// NullReferenceException when Delete runs.
        /// </summary>
        public ProjectFileDeleter_Hierarchy(IDataAccessor _dataAccessor)
        {

            dataAccessor = _dataAccessor;

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The folder is given split into its parent path and its own name, with an empty
        /// folderPath meaning a folder at the root.
        /// </summary>
        public void Delete(TransferDataModel transferData, string folderPath, string folderName) {

            // The first branch matches the folder itself; the LIKE branch matches descendants by
            // full-path prefix plus a trailing separator, so 'A\B' matches 'A\B\C' but not 'A\BC'.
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
                                zp_Projects_Folders AS folders
                                INNER JOIN zp_Projects_Files AS files
                                    ON files.FolderID = folders.FolderID
                            WHERE
                                folders.ProjectID = $projectID
                                AND files.Status <> 'Deleted'
                                AND
                                    (
                                        (
                                            UPPER(folders.FolderPath) = UPPER($folderPath)
                                            AND UPPER(folders.FolderName) = UPPER($folderName)
                                        )
                                        OR
                                            CASE
                                                WHEN folders.FolderPath = '' THEN
                                                    UPPER(folders.FolderName)
                                                ELSE
                                                    UPPER(folders.FolderPath) || '" + Path.DirectorySeparatorChar.ToString() + @"' || UPPER(folders.FolderName)
                                                END || '" + Path.DirectorySeparatorChar.ToString() + @"' 
                                            LIKE
                                                REPLACE(REPLACE(REPLACE(
                                                CASE
                                                    WHEN $folderPath = '' THEN
                                                        UPPER($folderName)
                                                    ELSE
                                                        UPPER($folderPath) || '" + Path.DirectorySeparatorChar.ToString() + @"' || UPPER($folderName)
                                                    END || '" + Path.DirectorySeparatorChar.ToString() + @"', '!', '!!'), '%', '!%'), '_', '!_') || '%' ESCAPE '!'
                                    )
                        )
                ;";

            // The target path is escaped before LIKE so that '!', '%' and '_' in folder names
            // count as literal characters. '!' is doubled first, so the escapes added next are not
            // themselves doubled. Example: root folder "50%_off" becomes "50%_OFF\", then
            // "50!%!_OFF\", then "50!%!_OFF\%". That pattern matches only full paths that begin
            // with "50%_OFF\".
            List<DataParameter> parameterList = [
                new DataParameter()
                {
                    // $folderPath and $folderName are used twice: raw in the exact-folder test,
                    // and joined into the escaped LIKE pattern for descendants. $syncDate fills
                    // both ModifyDate and LastSyncDownDate.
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
                    Key = "$folderName",
                    Value = folderName
                },
                new DataParameter()
                {
                    Key = "$syncDate",
                    Value = transferData.TransferStartDate
                }
            ];

            try
            {

                // One request is passed; when no folder or file matches, the UPDATE changes zero
                // rows and no exception comes from the statement itself.
                dataAccessor.Execute([
                    new DataRequest(
                        query: query,
                        parameters: parameterList)
                ]);

            }
            catch {

                // The bare throw rethrows the original exception with its stack intact, so
                // failures from Execute reach the caller of Delete unchanged.
                throw;

            }

        }

        #endregion

    }
}
