/*
 * Reads the BlockChain values of a sync's 'Pending' blocks in BlockNumber order, at most 5000 per
 * call, and returns null when there are none.
 */
using System.Data;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Upload;

internal class ManifestRetriever : IManifestRetriever
{
    private readonly IDataAccessor _dataAccessor;

    public ManifestRetriever(IDataAccessor _dataAccessor)
    {
        this._dataAccessor = _dataAccessor;
    }

    /// <summary>
    /// Retreieve the upload manifest block data
    /// </summary>
    /// <param name="transferData">The transfer data model</param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    /// <exception cref="PelmerexFailTokenException"></exception>
    /// <exception cref="PelmerexMessageException"></exception>
    /// <exception cref="PelmerexInformationException"></exception>
    public List<string>? RetrieveManifest(TransferDataModel transferData)
    {
        // LIMIT caps each batch. For example, 12,000 pending blocks need three successful send
        // cycles of 5000, 5000 and 2000, because only blocks still 'Pending' are read again.
        string strSQL = @"
                SELECT
                    BlockChain
                FROM
                    zp_Sync_Projects_Blocks
                WHERE
                    SyncID = $syncID
                    AND BlockStatus = 'Pending'
                ORDER BY
                    BlockNumber
                LIMIT 5000
                ;";

        List<DataParameter> args = [
                new DataParameter
                {
                    Key = "$syncID",
                    Value = transferData.SyncID
                },
            ];

        try
        {
            DataSet returnData = _dataAccessor.Retrieve(new DataRequest(strSQL, args));

            if (returnData == null || returnData.Tables.Count == 0 || returnData.Tables[0].Rows.Count == 0)
            {
                // Null, not an empty list, signals no pending blocks, and the caller checks for
                // both.
                return null;
            }

            List<string> returnList = [];
            foreach (DataRow row in returnData.Tables[0].Rows)
            {
                string? chain = row["BlockChain"].ToString();
                if (chain == null)
                {
                    return null;
                }

                returnList.Add(chain);
            }

            // The list keeps BlockNumber order, which is the order the values are written into the
            // manifest.
            return returnList;
        }
        catch
        {
            throw;
        }
    }
}
