using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.ProjectData
{
    /// <summary>
    /// Perform updating of a project's folder in the database.
    /// </summary>
    internal class ProjectFolderUpdater : IProjectFolderUpdater
    {
        private IDataAccessor dataAccessor;

        /// <param name="_dataAccessor">Object responsible for accessing the program's local data.</param>
        public ProjectFolderUpdater(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Update a project's folder in the database.
        /// </summary>
        /// <param name="transferData">The <see cref="TransferDataModel"/> object that hold data related to the program's current project transfer.</param>
        /// <param name="folderPath">Localized path of the project folder to be updated (path after the project's root folder).</param>
        /// <param name="folderName">Name of the project folder to be updated.</param>
        public void Update(TransferDataModel transferData, string folderPath, string folderName)
        {
            // The insert runs first and adds a row only when none exists for this path and name
            // (ignoring case). The update that follows then always finds exactly that row and sets
            // its status to 'Active'.
            string queryCreateFolder =
            """
                INSERT INTO zp_Projects_Folders (ProjectID, FolderPath, FolderName, Status, CreateDate, UserCreated, ModifyDate, UserModified)
                SELECT
                    $projectID,
                    UPPER($folderPath),
                    $folderName,
                    'Active',
                    $syncDate,
                    0,
                    $syncDate,
                    0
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
                ;
            """;

            // Rewriting FolderName records a change in capitalisation only, because the match
            // ignores case. It also brings back rows that were previously marked 'Deleted'.
            string queryUpdateFolder =
            """
                UPDATE
                    zp_Projects_Folders
                SET
                    FolderName = $folderName,
                    Status = 'Active',
                    ModifyDate = $syncDate,
                    UserModified = 0
                WHERE
                    ProjectID = $projectID
                    AND FolderPath = UPPER($folderPath)
                    AND UPPER(FolderName) = UPPER($folderName)
                ;
            """;

            List<DataParameter> paramsUpdateFolder = [
                new() { Key = "$projectID", Value = transferData.ProjectID },
                new() { Key = "$folderPath", Value = folderPath },
                new() { Key = "$folderName", Value = folderName },
                new() { Key = "$syncDate", Value = transferData.TransferStartDate },
            ];

            try
            {
                // Both statements go in one Execute call, in this order. Running the update before
                // the insert would leave a new folder without its 'Active' row having been set.
                dataAccessor.Execute(
                    [
                        new(
                            queryCreateFolder,
                            paramsUpdateFolder
                        ),

                        new(
                            queryUpdateFolder,
                            paramsUpdateFolder
                        ),
                    ],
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
