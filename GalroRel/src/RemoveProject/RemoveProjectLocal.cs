/*
 * Deletes everything stored locally for a project and its linked merge and history projects.
 * Remove builds an ordered list of DELETE requests that all share one parameter list and hands
 * them to the data accessor in a single Execute call. Child rows are deleted before the rows their
 * subqueries join through, so each subquery still finds the IDs it needs; reordering the steps can
 * leave orphaned rows behind. At the end the merge and history zp_Projects rows are removed, while
 * the root project's own row is kept.
 */
using LorraLix.DataAccess;

namespace GalroRel.RemoveProject;

internal class RemoveProjectLocal : IRemoveProjectLocal
{
    #region Properties
    /// <summary>
    /// Receives the full list of delete requests in one call.
    /// </summary>
    private readonly IDataAccessor dataAccessor;
    #endregion

    #region Constructors
    public RemoveProjectLocal(IDataAccessor _dataAccessor)
    {
        this.dataAccessor = _dataAccessor;
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Errors from the accessor reach the caller unchanged; the catch only rethrows.
    /// </summary>
    public void Remove(ProjectRemoveModel project)
    {
        try
        {
            List<DataRequest> requests = new List<DataRequest>();
            // One list serves every request. Each query uses only the keys it names, so all three
            // IDs are supplied every time.
            List<DataParameter> parameters = new List<DataParameter>
            {
                new DataParameter { Key = "$projectID", Value = project.ProjectID },
                new DataParameter { Key = "$mergeID", Value = project.MergeProjectID },
                new DataParameter { Key = "$historyID", Value = project.HistoryProjectID },
            };

            string query;

            #region Delete the project exclusions, files, folders
            // Exclusions hang directly off ProjectID, so their place in the order does not matter.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_Exclusions
                    WHERE
                        ProjectID IN ($projectID, $mergeID, $historyID)
                    ;";
            requests.Add(new DataRequest(query, parameters));

            // Clash details are reached through clashes, files and folders, so this must run
            // before those rows are deleted, or the subquery finds nothing and the details are
            // left behind. The subquery selects clash IDs and matches them against FileClashID.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_Files_Clashes_Details
                    WHERE
                        FileClashID IN
                            (
                                SELECT
                                    clashes.FileClashID
                                FROM
                                    zp_Projects_Files_Clashes AS clashes
                                    INNER JOIN zp_Projects_Files AS files
                                        ON clashes.FileID = files.FileID
                                    INNER JOIN zp_Projects_Folders AS folders
                                        ON files.FolderID = folders.FolderID
                                WHERE
                                    folders.ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            // Runs after the clash details, whose subquery joins through these rows, and before
            // files and folders, which this subquery joins through.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_Files_Clashes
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
                                    folders.ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            // Warnings are also found through files and folders, so they too must go before those
            // tables.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_Files_Warnings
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
                                    folders.ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            // Files go only after clashes and warnings, and are found through folders, so the
            // folders must still exist at this point.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_Files
                    WHERE
                        FolderID IN
                            (
                                SELECT
                                    FolderID
                                FROM
                                    zp_Projects_Folders
                                WHERE
                                    ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            // Folders come last in this group because every subquery above joins through them.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_Folders
                    WHERE
                        ProjectID IN ($projectID, $mergeID, $historyID)
                    ;";
            requests.Add(new DataRequest(query, parameters));
            #endregion

            #region Delete the Full Checks
            // Full check rows are keyed by ProjectID directly and need no join.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_FullCheck_Files
                    WHERE
                        ProjectID IN ($projectID, $mergeID, $historyID)
                    ;";
            requests.Add(new DataRequest(query, parameters));

            query = @"
                    DELETE
                    FROM
                        zp_Projects_FullCheck_Folders
                    WHERE
                        ProjectID IN ($projectID, $mergeID, $historyID)
                    ;";
            requests.Add(new DataRequest(query, parameters));

            // History rows are matched only on the history ID, not on the root or merge ID.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_History
                    WHERE
                        HistoryProjectID = $historyID
                    ;";
            requests.Add(new DataRequest(query, parameters));

            // Merge file rows are matched only on the merge ID.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_Merges_Files
                    WHERE
                        MergeProjectID = $mergeID
                    ;";
            requests.Add(new DataRequest(query, parameters));
            #endregion

            #region Delete the project linked
            // Removes link rows for any of the three projects.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_Linked
                    WHERE
                        ProjectID IN ($projectID, $mergeID, $historyID)
                    ;";
            requests.Add(new DataRequest(query, parameters));
            #endregion

            #region Delete the project locks
            // Locks held on any of the three projects are removed along with the rest.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_Locks
                    WHERE
                        ProjectID IN ($projectID, $mergeID, $historyID)
                    ;";
            requests.Add(new DataRequest(query, parameters));
            #endregion

            #region Delete the project zappacks
            // Items and users are reached through zp_Projects_BravoVans, so both are deleted
            // before that table.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_BravoVans_Items
                    WHERE
                        BravoVanID IN
                            (
                                SELECT
                                    BravoVanID
                                FROM
                                    zp_Projects_BravoVans
                                WHERE
                                    ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            query = @"
                    DELETE
                    FROM
                        zp_Projects_BravoVans_Users
                    WHERE
                        BravoVanID IN
                            (
                                SELECT
                                    BravoVanID
                                FROM
                                    zp_Projects_BravoVans
                                WHERE
                                    ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            // The parent table is cleared only now, after both subqueries above have used it.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_BravoVans
                    WHERE
                        ProjectID IN ($projectID, $mergeID, $historyID)
                    ;";
            requests.Add(new DataRequest(query, parameters));
            #endregion

            #region Delete the project syncs
            // Each sync child table is matched through zp_Sync_Projects by SyncID, so all of them
            // must go before zp_Sync_Projects itself is cleared.
            query = @"
                    DELETE
                    FROM
                        zp_Sync_Projects_Blocks
                    WHERE
                        SyncID IN
                            (
                                SELECT
                                    SyncID
                                FROM
                                    zp_Sync_Projects
                                WHERE
                                    ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            query = @"
                    DELETE
                    FROM
                        zp_Sync_Projects_Files
                    WHERE
                        SyncID IN
                            (
                                SELECT
                                    SyncID
                                FROM
                                    zp_Sync_Projects
                                WHERE
                                    ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            query = @"
                    DELETE
                    FROM
                        zp_Sync_Projects_Folders
                    WHERE
                        SyncID IN
                            (
                                SELECT
                                    SyncID
                                FROM
                                    zp_Sync_Projects
                                WHERE
                                    ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            query = @"
                    DELETE
                    FROM
                        zp_Sync_Projects_Messages
                    WHERE
                        SyncID IN
                            (
                                SELECT
                                    SyncID
                                FROM
                                    zp_Sync_Projects
                                WHERE
                                    ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            query = @"
                    DELETE
                    FROM
                        zp_Sync_Projects_Status
                    WHERE
                        SyncID IN
                            (
                                SELECT
                                    SyncID
                                FROM
                                    zp_Sync_Projects
                                WHERE
                                    ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            // Restart rows, including the pending ones inserted by the realtime restart handling,
            // are keyed by SyncID and are cleared with the other sync children.
            query = @"
                    DELETE
                    FROM
                        zp_Sync_Restarts
                    WHERE
                        SyncID IN
                            (
                                SELECT
                                    SyncID
                                FROM
                                    zp_Sync_Projects
                                WHERE
                                    ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            // This is cleared last in the sync group, since all six subqueries above select from
            // it.
            query = @"
                    DELETE
                    FROM
                        zp_Sync_Projects
                    WHERE
                        ProjectID IN ($projectID, $mergeID, $historyID)
                    ;";
            requests.Add(new DataRequest(query, parameters));
            #endregion

            #region Delete the project users
            // Usage rows are found through zp_Projects_Users, so they must go first.
            query = @"
                    DELETE
                    FROM
                        zp_Projects_Users_Usage
                    WHERE
                        ProjectUserID IN
                            (
                                SELECT
                                    ProjectUserID
                                FROM
                                    zp_Projects_Users
                                WHERE
                                    ProjectID IN ($projectID, $mergeID, $historyID)
                            )
                    ;";
            requests.Add(new DataRequest(query, parameters));

            query = @"
                    DELETE
                    FROM
                        zp_Projects_Users
                    WHERE
                        ProjectID IN ($projectID, $mergeID, $historyID)
                    ;";
            requests.Add(new DataRequest(query, parameters));
            #endregion

            #region Delete the project
            // Runs last, after every table above that refers to these projects has been cleared.
            query = @"
                    DELETE
                    FROM
                        zp_Projects
                    WHERE
                        ProjectID IN ($mergeID, $historyID)
                    ;";
            requests.Add(new DataRequest(query, parameters));
            #endregion

            // Nothing is deleted before this call, and the requests are passed in the order they
            // were added.
            this.dataAccessor.Execute(requests);
        }
        catch
        {
            throw;
        }
    }
    #endregion
}
