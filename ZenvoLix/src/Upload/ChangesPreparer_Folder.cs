/*
 * Rebuilds the zp_Sync_Projects_Folders rows for one sync. It batches a delete of the sync's
 * existing rows with an INSERT ... SELECT of the qualifying project folders, and sends both to the
 * data accessor in one Execute call. Unlike the file list, a folder path is always relative and
 * carries no trailing separator.
 */
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Upload;

internal class ChangesPreparer_Folder : IChangesPreparer
{
    private readonly IDataAccessor _dataAccessor;

    public ChangesPreparer_Folder(IDataAccessor _dataAccessor)
    {
        this._dataAccessor = _dataAccessor;
    }

    /// <summary>
    /// Insert the folder change list data into the database for upload
    /// </summary>
    /// <param name="transferData">The transfer data model</param>
    /// <param name="cutOffDate">The cutoff date to check if changes are newer than</param>
    /// <exception cref="Exception"></exception>
    /// <exception cref="PelmerexFailTokenException"></exception>
    /// <exception cref="PelmerexMessageException"></exception>
    /// <exception cref="PelmerexInformationException"></exception>
    public void Prepare(TransferDataModel transferData, string cutOffDate)
    {
        List<DataRequest> transactionList = [];

        string strSQL = @"
                DELETE
                FROM
                    zp_Sync_Projects_Folders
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

        // The delete runs first in the batch, so the insert below starts from an empty list for
        // this sync.
        transactionList.Add(new DataRequest(strSQL, args));

        // The path is FolderName alone for a top-level folder, or FolderPath, separator,
        // FolderName for a nested one; path A and name B give A\B on Windows and A/B elsewhere.
        // Folders must have changed after the cut-off but not after the sync's CreateDate, and
        // must be user modified. The root folder row, with empty path and name, is excluded.
        // Folders the user created and deleted since the cut-off are also dropped, except when the
        // cut-off is '1900-01-01 00:00:00.000'.
        strSQL =
            @"
                INSERT INTO zp_Sync_Projects_Folders (SyncID, FolderPath, Status)
                SELECT
                    $syncID,
                    CASE
                        WHEN folders.FolderPath = '' THEN
                            folders.FolderName
                        ELSE
                            folders.FolderPath || '" + Path.DirectorySeparatorChar + @"' || folders.FolderName
                        END,
                    folders.Status
                FROM
                    zp_Sync_Projects AS syncs
                    INNER JOIN  zp_Projects_Folders AS folders
                        ON folders.ModifyDate <= syncs.CreateDate
                        AND folders.ProjectID = syncs.ProjectID
                WHERE
                    syncs.SyncID = $syncID
                    AND folders.ModifyDate > $lastUpload
                    AND folders.UserModified = 1
                    AND NOT
                        (
                            folders.FolderPath = ''
                            AND folders.FolderName = ''
                        )
                    AND NOT
                        (
                            folders.Status = 'Deleted'
                            AND folders.CreateDate > $lastUpload
                            AND folders.UserCreated = 1
                            AND NOT
                                (
                                    $lastUpload = '1900-01-01 00:00:00.000'
                                    AND folders.UserModified = 1
                                )
                        )
                ;";
        // A fresh list, because the insert needs $lastUpload on top of $syncID.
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

        // The insert must stay after the delete in this list, or the new rows would be removed
        // along with the old ones.
        transactionList.Add(new DataRequest(strSQL, args));

        try
        {
            _dataAccessor.Execute(transactionList);
        }
        catch
        {
            throw;
        }
    }
}
