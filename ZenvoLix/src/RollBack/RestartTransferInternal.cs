/*
 * Writes new client and server status strings onto the zp_Sync_Projects row for the transfer's
 * SyncID and sets its ErrorCode to NULL, all in one Execute call. RollBackProcessor passes the
 * statuses its caller asked for, and only after the local roll-back and the remote restart request
 * have both run.
 */
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.RollBack {
    internal class RestartTransferInternal : IRestartTransferInternal {
        private IDataAccessor dataAccessor;
        public RestartTransferInternal(IDataAccessor _dataAccessor) {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Resets the transfer's status in the internal database and clears its error code.
        /// </summary>
        /// <param name="transferData"></param>
        public void Restart(TransferDataModel transferData, string clientStatus, string serverStatus) {
            try {
                // Reset status
                string commandText = @"
                    UPDATE
                        zp_Sync_Projects
                    SET
                        TransferStatus = $transferStatus,
                        ServerTransferStatus = $serverTransferStatus,
                        ErrorCode = NULL
                    WHERE
                        SyncID = $syncID
                    ;";
                // The placeholders are bound by key name, so the order of this list need not match
                // their order in the SQL.
                List<DataParameter> parameters = [
                    new () {
                        Key = "$transferStatus",
                        Value = clientStatus },
                    new () {
                        Key = "$serverTransferStatus",
                        Value = serverStatus },
                    new () {
                        Key = "$syncID",
                        Value = transferData.SyncID }
                ];
                // If no row has this SyncID, the UPDATE changes nothing and the statement itself
                // raises no error.
                dataAccessor.Execute([new(commandText, parameters)]);
            } catch {
                throw;
            }
        }
    }
}
