using System.IO;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.ProjectData
{
    /// <summary>
    /// Perform deleting of a project's folder in the database.
    /// </summary>
    internal class ProjectFolderDeleter : IProjectFolderDeleter
    {
        private IDataAccessor dataAccessor;

        /// <param name="_dataAccessor">Object responsible for accessing the program's local data.</param>
        public ProjectFolderDeleter(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Delete a project's folder in the database.
        /// NOTE: Method deletes the project folder and all sub-folders.
        /// </summary>
        /// <param name="transferData">The <see cref="TransferDataModel"/> object that hold data related to the program's current project transfer.</param>
        /// <param name="folderPath">Localized path of the project folder to be deleted (path after the project's root folder).</param>
        /// <param name="folderName">Name of the project folder to be deleted.</param>
        public void Delete(TransferDataModel transferData, string folderPath, string folderName)
        {
            // Matches the folder itself by exact path and case-insensitive name, or any folder
            // whose full path starts with "path/name/". For example, deleting path "A" with name
            // "B" also marks "A/B/C" but not "A/BC". The trailing separator is what keeps "BC"
            // out.
            string queryProjectFolderDelete =
            $"""
                UPDATE
                    zp_Projects_Folders
                SET
                    Status = 'Deleted',
                    ModifyDate = $syncDate,
                    UserModified = 0
                WHERE
                    ProjectID = $projectID
                    AND Status <> 'Deleted'
                    AND
                        (
                            (
                                FolderPath = UPPER($folderPath)
                                AND UPPER(FolderName) = UPPER($folderName)
                            )
                            OR
                                instr(
                                CASE
                                    WHEN FolderPath = '' THEN
                                        UPPER(FolderName)
                                    ELSE
                                        UPPER(FolderPath) || '{Path.DirectorySeparatorChar}' || UPPER(FolderName)
                                    END || '{Path.DirectorySeparatorChar}',
                                    CASE
                                        WHEN $folderPath = '' THEN
                                            UPPER($folderName)
                                        ELSE
                                            UPPER($folderPath) || '{Path.DirectorySeparatorChar}' || UPPER($folderName)
                                        END || '{Path.DirectorySeparatorChar}'
                                ) = 1
                            )
                ;
            """;

            // $syncDate is the transfer start date, so every row touched in one transfer carries
            // the same ModifyDate.
            List<DataParameter> paramsProjectFolderDelete = [
                new() { Key = "$projectID", Value = transferData.ProjectID },
                new() { Key = "$folderPath", Value = folderPath },
                new() { Key = "$folderName", Value = folderName },
                new() { Key = "$syncDate", Value = transferData.TransferStartDate },
            ];

            try
            {
                dataAccessor.Execute(
                    [new(
                        queryProjectFolderDelete,
                        paramsProjectFolderDelete
                    )],
                    ""
                );
            }
            catch
            {
                throw;
            }
        }
    }
}
