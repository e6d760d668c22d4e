/*
 * Rebuilds the zp_Sync_Projects_Files rows for one sync. It batches a delete of every row carrying
 * the sync's SyncID with an INSERT ... SELECT that copies the qualifying project files, each with
 * a built path and its status. Both statements go to the data accessor in one Execute call, with
 * the delete ahead of the insert. Running it again for the same sync replaces the list instead of
 * adding duplicate rows.
 */
using System.Text;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Upload;

internal class ChangesPreparer_File : IChangesPreparer
{
    private readonly IDataAccessor _dataAccessor;

    public ChangesPreparer_File(IDataAccessor _dataAccessor)
    {
        this._dataAccessor = _dataAccessor;
    }

    /// <summary>
    /// Insert the file change list data into the database for upload
    /// </summary>
    /// <param name="transferData">The transfer data model</param>
    /// <param name="cutOffDate">The cutoff date to check if changes are newer than</param>
    /// <exception cref="Exception"></exception>
    /// <exception cref="PelmerexFailTokenException"></exception>
    /// <exception cref="PelmerexMessageException"></exception>
    /// <exception cref="PelmerexInformationException"></exception>
    public void Prepare(TransferDataModel transferData, string cutOffDate)
    {
        // Requests are added in run order: the delete first, then the insert that refills the
        // list.
        List<DataRequest> transactionList = [];

        string strSQL = @"
                DELETE
                FROM
                    zp_Sync_Projects_Files
                WHERE
                    SyncID = $syncID
                ;";

        List<DataParameter> args = [
            new DataParameter
            {
                Key = "$syncID",
                Value = transferData.SyncID
            }
        ];

        transactionList.Add(new DataRequest(strSQL, args));

        StringBuilder sb = new StringBuilder();
        // Active files get an absolute path of LocalRootFolder plus the folder part plus the file
        // name; any other status, such as Deleted, gets only the relative part. The folder part is
        // empty for the root folder row (empty path and name), the name plus separator for a
        // top-level folder, and path, name and separator for a nested one. For example, with root
        // C:\P, folder path A, name B and file x.txt on Windows, this gives C:\P\A\B\x.txt when
        // Active and A\B\x.txt when Deleted.
        sb.Append(
            @"
                INSERT INTO zp_Sync_Projects_Files (SyncID, FilePath, Status)
                SELECT
                    $syncID,
                    CASE
                        WHEN files.Status = 'Active' THEN
                            project.LocalRootFolder || '" + Path.DirectorySeparatorChar + @"'
                        ELSE
                            ''
                        END
                        ||
                        CASE
                            WHEN folders.FolderPath = '' AND folders.FolderName = '' THEN
                                ''
                            WHEN folders.FolderPath = '' AND files.Status = 'Active' THEN
                                folders.FolderName || '" + Path.DirectorySeparatorChar + @"'
                            WHEN folders.FolderPath = '' THEN
                                folders.FolderName || '" + Path.DirectorySeparatorChar + @"'
                            ELSE
                                folders.FolderPath || '" + Path.DirectorySeparatorChar + @"' || folders.FolderName || '" + Path.DirectorySeparatorChar + @"'
                            END
                        || files.FileName,
                    files.Status
                FROM
                    zp_Sync_Projects AS syncs
                    INNER JOIN zp_Projects_Files AS files
                        ON files.ProjectID = syncs.ProjectID
                        AND files.ModifyDate <= syncs.CreateDate
                    INNER JOIN zp_Projects_folders AS folders
                        ON folders.FolderID = files.FolderID
                    INNER JOIN zp_Projects AS project
                        ON project.ProjectID = syncs.ProjectID
                WHERE
                    syncs.SyncID = $syncID    
                    AND files.ModifyDate > $lastUpload
                    AND files.UserModified = 1
                    AND NOT
                        (
                            files.Status = 'Deleted'
                            AND files.CreateDate > $lastUpload
                            AND files.UserCreated = 1
                            AND NOT
                                (
                                    $lastUpload = '1900-01-01 00:00:00.000'
                                    AND files.UserModified = 1
                                )
                        )
                    AND
                        (
                            files.FileModifyDate <> IFNULL(files.LastSyncDownDate, '1900-01-01 00:00:00.000')
                            OR
                            files.Status = 'Deleted'
                        )
                ;");

        // A new list is assigned here and the first request's list is left untouched, so the
        // delete keeps its single $syncID parameter.
        args = [
            new DataParameter
            {
                Key = "$syncID",
                Value = transferData.SyncID
            },

            new DataParameter
            {
                Key = "$lastUpload",
                Value = cutOffDate
            },
        ];

        // Rows must have ModifyDate after the cut-off but not after the sync's CreateDate, and
        // must be user modified. Files the user created and deleted since the cut-off are dropped,
        // except when the cut-off equals '1900-01-01 00:00:00.000'. Rows whose FileModifyDate
        // still equals LastSyncDownDate are skipped unless deleted, and a null LastSyncDownDate
        // counts as that 1900 date. The dates are compared as the strings passed in, so the
        // cut-off must use the same sortable format.
        transactionList.Add(new DataRequest(sb.ToString(), args));

        try
        {
            // Both requests go in one call so the delete always precedes the insert; any failure
            // is rethrown unchanged.
            _dataAccessor.Execute(transactionList);
        }
        catch
        {
            throw;
        }
    }

}
