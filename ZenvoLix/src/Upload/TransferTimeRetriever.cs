using System.Data;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Upload;

/// <summary>
/// Retrieves the transfer start time from the local database.
/// </summary>
internal class TransferTimeRetriever(IDataAccessor _dataAccessor) : ITransferTimeRetriever
{
    /// <inheritdoc/>
    public string GetSyncTime(TransferDataModel transferData)
    {
        // Get previous SYNC UP's CreateDate which
        // is considered as the last contact with the server:
        string sql = @"
                SELECT
                    prevSync.CreateDate
                FROM
                    zp_Sync_Projects AS thisSync
                    INNER JOIN zp_Sync_Projects AS prevSync
                        ON prevSync.ProjectID = thisSync.ProjectID
                        AND prevSync.CreateDate < thisSync.CreateDate
                WHERE
                    thisSync.SyncID = $syncID
                    AND prevSync.TransferType = 'SYNCUP'
                ORDER BY
                    prevSync.SyncID DESC
                LIMIT 1
                ;";

        // Only SyncID is bound; the SYNCUP filter is literal SQL.
        List<DataParameter> parameters =
        [
            new DataParameter { Key = "$syncID", Value = transferData.SyncID }
        ];

        try
        {
            DataSet? dataSet = _dataAccessor.Retrieve(new DataRequest(sql, parameters, null), "");
            // With no earlier SYNCUP for the project, a fixed early date is returned so every
            // later change counts as newer.
            if (dataSet == null
                || dataSet.Tables.Count == 0
                || dataSet.Tables[0].Rows.Count == 0)
            {
                return "1900-01-01 00:00:00.000"; // No previous SYNC UP transfer found:
            }

            // The value comes back as the stored text, in the same form as the fallback.
            string? syncTime = dataSet.Tables[0].Rows[0]["CreateDate"].ToString();
            return syncTime ?? "1900-01-01 00:00:00.000";
        }
        catch
        {
            throw;
        }
    }
}
