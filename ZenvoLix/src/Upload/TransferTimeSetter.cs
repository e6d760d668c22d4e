/*
 * Overwrites the sync's CreateDate in zp_Sync_Projects with the transfer's start date.
 */
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Upload;

/// <summary>
/// Sets the transfer start time in the local database.
/// </summary>
internal class TransferTimeSetter(IDataAccessor _dataAccessor) : ITransferTimeSetter
{
    /// <inheritdoc/>
    public void UpdateTransferStartTime(TransferDataModel transferData)
    {
        try
        {
            // TransferTimeRetriever compares CreateDate values to find earlier SYNCUP rows of the
            // same project, so the value written here decides which syncs count as coming before
            // or after this one.
            string sql = @"
                    UPDATE
                        zp_Sync_Projects
                    SET
                        CreateDate = $syncDate
                    WHERE
                        SyncID = $syncID
                    ;";

            List<DataParameter> parameters =
            [
                new DataParameter { Key = "$syncID", Value = transferData.SyncID },
                new DataParameter { Key = "$syncDate", Value = transferData.TransferStartDate }
            ];

            _dataAccessor.Execute([new DataRequest(sql, parameters, null)], "");
        }
        catch
        {
            throw;
        }
    }
}
