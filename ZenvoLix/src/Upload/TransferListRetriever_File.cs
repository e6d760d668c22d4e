using System.Data;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Upload;

/// <summary>
/// Represents an object that retrieve a list of file transfer data.
/// </summary>
/// <remarks>
/// Instanced 1 per Transfer; disposed after every thrown
/// exception or at the end of the process.
/// </remarks>
/// <param name="_dataAccessor">
/// Injected instance of database accessor.
/// </param>
internal class TransferListRetriever_File(IDataAccessor _dataAccessor) : ITransferListRetriever
{
    /// <inheritdoc/>
    public List<string> GetTransferList(TransferDataModel transferData, string status)
    {
        // Returns file paths for this sync in the given status, in no guaranteed order.
        string sql = @"
                SELECT
                    FilePath
                FROM
                    zp_Sync_Projects_Files
                WHERE
                    SyncID = $syncID
                    AND Status = $status
                ;";

        List<DataParameter> parameters =
        [
            new DataParameter { Key = "$syncID", Value = transferData.SyncID },
            new DataParameter { Key = "$status", Value = status }
        ];

        try
        {
            DataSet? dataSet = _dataAccessor.Retrieve(new DataRequest(sql, parameters, null), "");
            // No result set is treated as an empty list, not as a failure.
            if (dataSet == null || dataSet.Tables.Count == 0)
            {
                return [];
            }

            List<string> fileList = [];
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                // A NULL FilePath becomes an empty string through DBNull.ToString and is still
                // added, so the list can hold empty entries.
                string? fileData = row["FilePath"].ToString();
                if (fileData != null)
                {
                    fileList.Add(fileData);
                }
            }

            return fileList;
        }
        catch
        {
            throw;
        }
    }
}
