/*
 * Registers a new project in the local database, then records its user list and creates its folder
 * on disk. Register and RegisterAsync build one ordered batch of seven insert requests through
 * GetProjectCreateRequest and hand it to the data accessor. They then call the user-list updater
 * and Directory.CreateDirectory. The batch writes the main project row, a merge row and a history
 * row that point back to it through MergeProjectID and HistoryProjectID, a root folder row for
 * each of the three, and one exclusion row. Every token is uppercased in the SQL parameters, so
 * lookups between statements match the stored form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GalmeFen.Projects;

using Helper;
using Models;

using LorraLix.DataAccess;

internal class ProjectRegisterLocal : IProjectRegisterLocal
{
    private readonly IDataAccessor dataAccessor;
    private readonly IProjectUpdateUserListLocal updateUserList;

    public ProjectRegisterLocal(
        IDataAccessor _dataAccessor,
        IProjectUpdateUserListLocal _updateUserList
    ) {
        this.dataAccessor = _dataAccessor;
        this.updateUserList = _updateUserList;
    }

    /// <summary>
    /// Runs three steps in a fixed order: the database batch, then the user list, then the folder.
    /// A failure in any step propagates and the later steps do not run; work already done by
    /// earlier steps is not undone here. It returns true whenever no exception is thrown, so it
    /// never returns false.
    /// </summary>
    public bool Register(
        ProjectCreateModel projectCreateModel
    ) {
        try {
            dataAccessor.Execute(
                this.GetProjectCreateRequest(
                    projectCreateModel
                ),
                ""
            );

            // This receives the caller's token as given; unlike the SQL parameters, it is not
            // uppercased here.
            this.updateUserList.UpdateUsers(
                projectCreateModel.ProjectUserToken,
                projectCreateModel.ProjectUsers
            );

            // Only the main project folder is created on disk; the Merges and History paths are
            // just stored in their rows. CreateDirectory does nothing if the folder already
            // exists.
            Directory.CreateDirectory(
                projectCreateModel.ProjectFolder
            );

        } catch {
            throw;
        }

        return true;
    }


    /// <summary>
    /// Follows the same sequence as Register, awaiting the batch and the user-list update; the
    /// folder is still created synchronously.
    /// </summary>
    public async Task<bool> RegisterAsync(
        ProjectCreateModel projectCreateModel
    ) {
        try {
            await this.dataAccessor.ExecuteAsync(
                this.GetProjectCreateRequest(
                    projectCreateModel
                ),
                ""
            );

            await this.updateUserList.UpdateUsersAsync(
                projectCreateModel.ProjectUserToken,
                projectCreateModel.ProjectUsers
            );

            Directory.CreateDirectory(
                projectCreateModel.ProjectFolder
            );

        } catch {
            throw;
        }

        return true;
    }


    /// <summary>
    /// Builds the seven requests in dependency order. Each later statement finds its ProjectID by
    /// selecting a row written earlier in this list by token. The main project row must therefore
    /// come first, and each merge or history row must precede its folder row. If an earlier insert
    /// writes nothing, the dependent selects match no row and insert nothing.
    /// </summary>
    private List<DataRequest> GetProjectCreateRequest(
        ProjectCreateModel projectCreateModel
    ) {
        try {
            // The part of DisplayName before the first comma names the merge and history folders.
            // For "Alpha,Beta", IndexOf gives 5 and Substring(0, 5) yields "Alpha". With no comma
            // the whole name is used, and a leading comma yields an empty name. A null DisplayName
            // throws here before any request is built.
            int openGroupCharacterPosition = 
                projectCreateModel.DisplayName.IndexOf(',');

            string mainProjectName;

            if(openGroupCharacterPosition == -1) {
                mainProjectName = projectCreateModel.DisplayName;

            } else {
                mainProjectName = projectCreateModel.DisplayName.Substring(
                    0,
                    openGroupCharacterPosition
                );
            }


            return [

                this.GetProjectCreate(
                    projectCreateModel.ProjectUserToken,
                    projectCreateModel.DisplayName,
                    projectCreateModel.ProjectType,
                    projectCreateModel.Owner,
                    projectCreateModel.ProjectFolder,
                    projectCreateModel.DownloadAmount
                ),
                this.GetProjectCreateFolder(
                    projectCreateModel.ProjectUserToken
                ),
                this.GetProjectExlusionsList(
                    projectCreateModel.ProjectUserToken
                ),


                this.GetMergeProjectCreate(
                    projectCreateModel.ProjectUserToken,
                    projectCreateModel.MergeProjectUserToken,
                    mainProjectName
                ),
                this.GetMergeProjectCreateFolder(
                    projectCreateModel.MergeProjectUserToken
                ),


                this.GetHistoryProjectCreate(
                    projectCreateModel.ProjectUserToken,
                    projectCreateModel.HistoryProjectUserToken,
                    mainProjectName
                ),
                this.GetHistoryProjectCreateFolder(
                    projectCreateModel.HistoryProjectUserToken
                ),
            ];

        } catch {
            throw;
        }
    }


    /// <summary>
    /// Builds the main project insert. The WHERE NOT EXISTS guard makes it write nothing when a row
    /// with the same uppercased token already exists, so registering a token twice keeps the first
    /// row. MergeProjectID and HistoryProjectID start at -1, since this is the row the companion
    /// rows point to. Both watcher suspension times start at the 1900 value.
    /// </summary>
    private DataRequest GetProjectCreate(
        string projectUserToken,
        string displayName,
        ProjectTypes projectType,
        bool isOwner,
        string projectFolder,
        long downloadAmount
    ) {
        try {
            string query = @"
                    INSERT INTO zp_Projects (ProjectUserToken, MergeProjectID, HistoryProjectID, DisplayName, ProjectType, Owner, LocalRootFolder, RequireSyncDown, FullCheck, SuspendWatcherStart, SuspendWatcherEnd) 
                    SELECT
                        $projectUserToken,
                        -1,
                        -1,
                        $displayName,
                        $projectType,
                        $owner,
                        $localRootFolder,
                        $requireSyncDown,
                        $fullCheck,
                        '1900-01-01 00:00:00.000',
                        '1900-01-01 00:00:00.000'
                    WHERE NOT EXISTS (SELECT
                                            'x'
                                        FROM
                                            zp_Projects AS existingProjects
                                        WHERE
                                            existingProjects.ProjectUserToken = $projectUserToken
                                        )
                    ;";

            // All values are passed as strings. Any ProjectTypes value other than FileTransfer is
            // stored as "Unity". Owner and FullCheck both take "1" for an owner and "0" otherwise.
            // RequireSyncDown is "1" only for a positive downloadAmount, so 0 or -3 give "0" while
            // 250 gives "1".
            return new DataRequest(
                query: query,
                parameters: [
                    new DataParameter{
                        // Uppercased so that it matches the uppercased token lookups in the
                        // requests that follow.
                        Key = "$projectUserToken",
                        Value = projectUserToken.ToUpper()
                    },
                    new DataParameter{
                        Key = "$displayName",
                        Value = displayName
                    },
                    new DataParameter{
                        Key = "$projectType",
                        Value = projectType == ProjectTypes.FileTransfer ? 
                            "File Transfer" : 
                            "Unity"
                    },
                    new DataParameter{
                        Key = "$owner",
                        Value = isOwner ? "1" : "0"
                    },
                    new DataParameter{
                        Key = "$localRootFolder",
                        Value = projectFolder
                    },
                    new DataParameter{
                        Key = "$requireSyncDown",
                        Value = downloadAmount > 0 ? "1" : "0"
                    },
                    new DataParameter{
                        Key = "$fullCheck",
                        Value = isOwner ? "1" : "0"
                    },
                ]
            );

        } catch {
            throw;
        }
    }


    /// <summary>
    /// Adds the root folder row, with empty FolderPath and FolderName and status Active, for the
    /// main project found by token. The NOT EXISTS check skips the insert when that project already
    /// has such a row, so reruns add no second root folder. CreateDate and ModifyDate share one UTC
    /// timestamp, and both user columns are set to 1.
    /// </summary>
    private DataRequest GetProjectCreateFolder(
        string projectUserToken
    ) {
        try {
            // The timestamp uses the same yyyy-MM-dd HH:mm:ss.fff layout as the 1900 value in the
            // project rows, down to milliseconds. It is read when this request is built, so each
            // folder request can carry a slightly different time.
            return new DataRequest(
                query: @"
                    INSERT INTO zp_Projects_Folders(ProjectID, FolderPath, FolderName, Status, CreateDate, UserCreated, ModifyDate, UserModified)
                    SELECT
                        ProjectID,
                        '',
                        '',
                        'Active',
                        $timeStamp,
                        1,
                        $timeStamp,
                        1
                    FROM
                        zp_Projects AS project
                    WHERE
                        project.ProjectUserToken = $projectUserToken
                        AND NOT EXISTS
                            (
                                SELECT
                                    'x'
                                FROM
                                    zp_Projects_Folders AS existingFolders
                                WHERE
                                    existingFolders.ProjectID = project.ProjectID
                                    AND existingFolders.FolderPath = ''
                                    AND existingFolders.FolderName = ''
                            )
                    ;",
                parameters: [
                    new DataParameter{
                        Key = "$projectUserToken",
                        Value = projectUserToken.ToUpper()
                    },
                    new DataParameter{
                        Key = "$timeStamp",
                        Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")
                    },
                ]
            );

        } catch {
            throw;
        }
    }


    /// <summary>
    /// Adds one exclusion row for the main project that excludes the ".DS_Store" extension, with
    /// empty folder and file columns. It matches the project by token, so it inserts nothing if the
    /// main row is absent.
    /// </summary>
    private DataRequest GetProjectExlusionsList(
        string projectUserToken
    ) {
        try {
            return new DataRequest(
                query: @"
                    INSERT INTO zp_Projects_Exclusions(ProjectID, ExcludedFolder, ExcludedExtension, ExcludedFile)
                    SELECT
                        ProjectID,
                        '',
                        '.DS_Store',
                        ''
                    FROM
                        zp_Projects AS project
                    WHERE
                        project.ProjectUserToken = $projectUserToken
                    ;",
                parameters: [
                    new DataParameter{
                        Key = "$projectUserToken",
                        Value = projectUserToken.ToUpper()
                    },
                ]
            );

        } catch {
            throw;
        }
    }


    /// <summary>
    /// Builds the merge row. It copies the main project's ProjectID into MergeProjectID and leaves
    /// HistoryProjectID at -1. It stores an empty DisplayName and ProjectType, with sync-down and
    /// full check set to 0. The row is inserted only when the main row exists and no row already
    /// uses the merge token.
    /// </summary>
    private DataRequest GetMergeProjectCreate(
        string projectUserToken,
        string mergeProjectUserToken,
        string projectName
    ) {
        try {
            string query = @"
                    INSERT INTO zp_Projects (ProjectUserToken, MergeProjectID, HistoryProjectID, DisplayName, ProjectType, LocalRootFolder, RequireSyncDown, FullCheck, SuspendWatcherStart, SuspendWatcherEnd) 
                    SELECT
                        $mergeProjectUserToken,
                        project.ProjectID,
                        -1,
                        '',
                        '',
                        $mergeFolderPath,
                        0,
                        0,
                        '1900-01-01 00:00:00.000',
                        '1900-01-01 00:00:00.000'
                    FROM
                        zp_Projects AS project
                    WHERE
                        project.ProjectUserToken = $projectUserToken
                        AND NOT EXISTS
                            (    
                                SELECT
                                    'x'
                                FROM
                                    zp_Projects AS existingProjects
                                WHERE
                                    existingProjects.ProjectUserToken = $mergeProjectUserToken
                            )
                    ;";


            // LocalRootFolder is built under the user's Documents folder from a fixed subfolder,
            // the main project name and then Merges. For "Alpha,Beta" it ends in Alpha followed by
            // Merges, joined with the platform's separator.
            return new DataRequest(
                query: query,
                parameters: [

                    new DataParameter{
                        Key = "$projectUserToken",
                        Value = projectUserToken.ToUpper()
                    },

                    new DataParameter{
                        Key = "$mergeProjectUserToken",
                        Value = mergeProjectUserToken.ToUpper()
                    },

                    new DataParameter{
                        Key = "$mergeFolderPath",
                        Value = Path.Combine(
                            Environment.GetFolderPath(
                                Environment.SpecialFolder.MyDocuments
                            ),
                            "Pelmerex",
                            projectName,
                            "Merges"
                        )
                    },
                ]
            );

        } catch {
            throw;
        }
    }


    /// <summary>
    /// Adds the root folder row for the merge project, found by the merge token, using the same
    /// guard and timestamps as the main project's folder row. It finds a ProjectID only if the
    /// merge row from the previous request exists.
    /// </summary>
    private DataRequest GetMergeProjectCreateFolder(
        string mergeProjectUserToken
    ) {
        try {
            return new DataRequest(
                query: @"
                    INSERT INTO zp_Projects_Folders(ProjectID, FolderPath, FolderName, Status, CreateDate, UserCreated, ModifyDate, UserModified)
                    SELECT
                        ProjectID,
                        '',
                        '',
                        'Active',
                        $timeStamp,
                        1,
                        $timeStamp,
                        1
                    FROM
                        zp_Projects AS project
                    WHERE
                        project.ProjectUserToken = $mergeProjectUserToken
                        AND NOT EXISTS
                            (
                                SELECT
                                    'x'
                                FROM
                                    zp_Projects_Folders AS existingFolders
                                WHERE
                                    existingFolders.ProjectID = project.ProjectID
                                    AND existingFolders.FolderPath = ''
                                    AND existingFolders.FolderName = ''
                            )
                    ;",
                parameters: [
                    new DataParameter{
                        Key = "$mergeProjectUserToken",
                        Value = mergeProjectUserToken.ToUpper()
                    },
                    new DataParameter{
                        Key = "$timeStamp",
                        Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")
                    },
                ]
            );

        } catch {
            throw;
        }
    }
    

    /// <summary>
    /// Mirrors the merge row with the roles swapped: the main ProjectID goes into HistoryProjectID
    /// and MergeProjectID stays -1. Its folder ends in History instead of Merges, under the same
    /// main project name.
    /// </summary>
    private DataRequest GetHistoryProjectCreate(
        string projectUserToken,
        string historyProjectUserToken,
        string projectName
    ) {
        try {
            string query = @"
                    INSERT INTO zp_Projects (ProjectUserToken, MergeProjectID, HistoryProjectID, DisplayName, ProjectType, LocalRootFolder, RequireSyncDown, FullCheck, SuspendWatcherStart, SuspendWatcherEnd) 
                    SELECT
                        $historyProjectUserToken,
                        -1,
                        project.ProjectID,
                        '',
                        '',
                        $historyFolderPath,
                        0,
                        0,
                        '1900-01-01 00:00:00.000',
                        '1900-01-01 00:00:00.000'
                    FROM
                        zp_Projects AS project
                    WHERE
                        project.ProjectUserToken = $projectUserToken
                        AND NOT EXISTS
                            (    
                                SELECT
                                    'x'
                                FROM
                                    zp_Projects AS existingProjects
                                WHERE
                                    existingProjects.ProjectUserToken = $historyProjectUserToken
                            )
                    ;";


            return new DataRequest(
                query: query,
                parameters: [
                    new DataParameter{
                        Key = "$projectUserToken",
                        Value = projectUserToken.ToUpper()
                    },
                    new DataParameter{
                        Key = "$historyProjectUserToken",
                        Value = historyProjectUserToken.ToUpper()
                    },
                    new DataParameter{
                        Key = "$historyFolderPath",
                        Value = Path.Combine(
                            Environment.GetFolderPath(
                                Environment.SpecialFolder.MyDocuments
                            ),
                            "Pelmerex",
                            projectName,
                            "History"
                        )
                    },
                ]
            );

        } catch {
            throw;
        }
    }


    /// <summary>
    /// Adds the root folder row for the history project, found by the history token. It must run
    /// after the history row insert to find a ProjectID.
    /// </summary>
    private DataRequest GetHistoryProjectCreateFolder(
        string historyProjectUserToken
    ) {
        try {
            return new DataRequest(
                query: @"
                    INSERT INTO zp_Projects_Folders(ProjectID, FolderPath, FolderName, Status, CreateDate, UserCreated, ModifyDate, UserModified)
                    SELECT
                        ProjectID,
                        '',
                        '',
                        'Active',
                        $timeStamp,
                        1,
                        $timeStamp,
                        1
                    FROM
                        zp_Projects AS project
                    WHERE
                        project.ProjectUserToken = $historyProjectUserToken
                        AND NOT EXISTS
                            (
                                SELECT
                                    'x'
                                FROM
                                    zp_Projects_Folders AS existingFolders
                                WHERE
                                    existingFolders.ProjectID = project.ProjectID
                                    AND existingFolders.FolderPath = ''
                                    AND existingFolders.FolderName = ''
                            )
                    ;",
                parameters: [
                    new DataParameter{
                        Key = "$historyProjectUserToken",
                        Value = historyProjectUserToken.ToUpper()
                    },
                    new DataParameter{
                        Key = "$timeStamp",
                        Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")
                    },
                ]
            );

        } catch {
            throw;
        }
    }
}
