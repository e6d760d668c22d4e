/*
 * Reads the TransferStatus and ServerTransferStatus columns for one SyncID from zp_Sync_Projects
 * and returns them through two out strings. Both outputs start as empty strings, so a missing row
 * or an empty result gives the caller "" rather than null. RollBackProcessor relies on this when
 * it compares them to COMPLETE.
 */
using System.Data;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.RollBack {
    internal class CurrentStatusRetriever : ICurrentStatusRetriever {
        private readonly IDataAccessor dataAccessor;
        public CurrentStatusRetriever(IDataAccessor _dataAccessor) {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Retreives the transferStatus and serverTransferStatus
        /// </summary>
        /// <param name="transferData"></param>
        /// <param name="clientStatus"></param>
        /// <param name="serverStatus"></param>
        public void GetStatus(TransferDataModel transferData, out string clientStatus, out string serverStatus) {
            try {
                // Out parameters must be set before any return, and the early return below leaves
                // both empty.
                clientStatus = "";
                serverStatus = "";
                string commandText = @"
                    SELECT
                        TransferStatus,
                        ServerTransferStatus
                    FROM
                        zp_Sync_Projects
                    WHERE
                        SyncID = $syncID
                    ;";
                List<DataParameter> parameters = [ new () { Key = "$syncID", Value = transferData.SyncID } ];

                // Retrieve the data
                DataSet? dataSet = dataAccessor.Retrieve(new (commandText, parameters));
                if (dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0) {
                    return;
                }
                // Only the first row is read. A DBNull column turns into an empty string through
                // ToString and is assigned as is.
                string? dataHolder = dataSet.Tables[0].Rows[0]["TransferStatus"].ToString();
                if (dataHolder != null) { clientStatus = dataHolder; }
                dataHolder = dataSet.Tables[0].Rows[0]["ServerTransferStatus"].ToString();
                if (dataHolder != null) { serverStatus = dataHolder; }
            } catch {
                throw;
            }
        }
    }
}
