/*
 * Reports whether every block of a sync has reached 'ManifestSent' or 'Complete', by finding the
 * highest row id among its blocks in any other status.
 */
using System.Data;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Upload;

internal class ManifestChecker : IManifestChecker
{
    private readonly IDataAccessor _dataAccessor;

    public ManifestChecker(IDataAccessor _dataAccessor)
    {
        this._dataAccessor = _dataAccessor;
    }

    /// <summary>
    /// Check the manifest to see if the transfer was completed or not
    /// </summary>
    /// <param name="transferData">The transfer data model</param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    /// <exception cref="PelmerexFailTokenException"></exception>
    /// <exception cref="PelmerexMessageException"></exception>
    /// <exception cref="PelmerexInformationException"></exception>
    public bool CheckManifest(TransferDataModel transferData)
    {

        // MAX gives null when no row matches, and IFNULL turns that into 0, so 0 means nothing is
        // left to send; a sync with no block rows at all also yields 0.
        string strSQL = @"
                SELECT
                    IFNULL(MAX(_ROWID_), 0) AS BlocksToSend
                FROM
                    zp_Sync_Projects_Blocks
                WHERE
                    SyncID = $syncID
                    AND BlockStatus NOT IN ('ManifestSent', 'Complete')
                ;";

        List<DataParameter> args = [
            new DataParameter
            {
                Key = "$syncID",
                Value = transferData.SyncID
            }
        ];

        try
        {
            DataSet returnData = _dataAccessor.Retrieve(new DataRequest(strSQL, args));

            if (returnData == null || returnData.Tables.Count == 0 || returnData.Tables[0].Rows.Count == 0)
            {
                // An empty or missing result is treated as not complete.
                return false;
            }

            // Compared as text, so any nonzero row id, meaning at least one block is still unsent,
            // returns false.
            return returnData.Tables[0].Rows[0]["BlocksToSend"].ToString() == "0";
        }
        catch
        {
            throw;
        }
    }
}
