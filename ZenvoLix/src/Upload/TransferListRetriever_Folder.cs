/*
 * Lists the folder paths of a sync that have a given status in zp_Sync_Projects_Folders, with
 * directory separators turned into backslashes.
 */
using System.Data;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Upload;

/// <summary>
/// Represents an object that retrieve a list of folder transfer data.
/// </summary>
/// <remarks>
/// Instanced 1 per Transfer; disposed after every thrown exception or
/// at the end of OutputBuildProcessor.Process().
/// </remarks>
internal class TransferListRetriever_Folder(IDataAccessor _dataAccessor) : ITransferListRetriever
{
    /// <inheritdoc/>
    public List<string> GetTransferList(TransferDataModel transferData, string status)
    {
        string sql = @"
                SELECT
                    FolderPath
                FROM
                    zp_Sync_Projects_Folders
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
            // When there is no result set, the method returns an empty list, which
            // OutputBuildProcessor treats as nothing of that kind to send.
            if (dataSet == null || dataSet.Tables.Count == 0)
            {
                return [];
            }

            List<string> folderList = [];
            // Rows keep the order the database returns, since the query has no ORDER BY.
            foreach (DataRow row in dataSet.Tables[0].Rows)
            {
                string? folderData = row["FolderPath"].ToString();
                if (folderData != null)
                {
                    // Replacing the platform separator gives backslashes on every system. Where
                    // the separator is '/', a/b becomes a\b; where it is already a backslash, the
                    // text stays unchanged.
                    folderData = folderData.Replace(Path.DirectorySeparatorChar, '\\');
                    folderList.Add(folderData);
                }
            }

            return folderList;
        }
        catch
        {
            throw;
        }
    }
}
