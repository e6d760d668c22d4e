/*
 * Writes a transfer status onto the sync's zp_Sync_Projects row and stamps ModifyDate with the
 * current UTC time as text with millisecond precision.
 */
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Shared;

/// <summary>
/// Represents an object that sets the TransferStatus in zp_Sync_Projects.
/// </summary>
/// <param name="_dataAccessor">
/// Injected instance of database accessor.
/// </param>
internal class ClientStatusSetter(IDataAccessor _dataAccessor) : IClientStatusSetter
{
    /// <inheritdoc/>
    public void SetStatus(TransferDataModel? transferData, string status)
    {
        // A null transfer is ignored without error, so no status is written.
        if (transferData == null)
        {
            return;
        }

        // Only the row whose SyncID matches is updated; if no row matches, nothing is changed.
        string sql = @"
                UPDATE
                    zp_Sync_Projects
                SET
                    TransferStatus = $transferStatus,
                    ModifyDate = $modifyDate
                WHERE
                    SyncID = $syncID
                ;";

        List<DataParameter> parameters =
        [
            new DataParameter { Key = "$transferStatus", Value = status },
            new DataParameter { Key = "$syncID", Value = transferData.SyncID },
            new DataParameter { Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") }
        ];

        try
        {
            // The update is sent to Execute as a one-element request list.
            _dataAccessor.Execute([new DataRequest(sql, parameters, null)], "");
        }
        catch
        {
            throw;
        }
    }
}
