/*
 * Deletes every zp_Sync_Projects_Blocks row for the transfer's SyncID in one Execute call.
 * RollBackDownload calls it when stepping back through the AwaitBlockList or RetrieveBlockList
 * stage, which leaves that sync with no block rows.
 */
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.RollBack {
    internal class RollBackDownload_AwaitBlockList : IRollBackDownload_AwaitBlockList {
        private IDataAccessor dataAccessor;
        public RollBackDownload_AwaitBlockList(IDataAccessor _dataAccessor) {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Removes all of this sync's rows in zp_Sync_Projects_Blocks
        /// </summary>
        public void RollBack(TransferDataModel transferData) {
            try {
                List<DataParameter> parameters = [new () {
                    Key = "$syncID",
                    Value = transferData.SyncID }];

                // Clear our blocks table
                string commandText = @"
                    DELETE
                    FROM
                        zp_Sync_Projects_Blocks
                    WHERE
                        SyncID = $syncID
                    ;";
                // Running this again when no rows remain deletes nothing and does not fail on that
                // account.
                dataAccessor.Execute([new (commandText, parameters)]);
            } catch {
                throw;
            }
        }
    }
}
