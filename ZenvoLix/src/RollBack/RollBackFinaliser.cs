/*
 * Marks the restart requests for the transfer's SyncID in zp_Sync_Restarts as Processed and stamps
 * their ModifyDate with the current UTC time. Only rows still Pending are touched, so a second
 * call changes nothing and rows processed earlier keep their dates. RollBackProcessor calls it
 * last, on both its early COMPLETE path and its full roll-back path.
 */
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.RollBack {
    internal class RollBackFinaliser : IRollBackFinaliser {
        private IDataAccessor dataAccessor;
        public RollBackFinaliser(IDataAccessor _dataAccessor) {
            dataAccessor = _dataAccessor;
        }

        public void Finalise(TransferDataModel transferData) {
            try {
                // Process any restart requests
                string commandText = @"
                    UPDATE
                        zp_Sync_Restarts
                    SET
                        Status = 'Processed',
                        ModifyDate = $modifyDate
                    WHERE
                        SyncID = $syncID
                        AND Status = 'Pending'
                    ;";
                List<DataParameter> parameters = [
                    new () {
                        Key = "$syncID",
                        Value = transferData.SyncID },
                    new () {
                        Key = "$modifyDate",
                        Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") }
                ];
                // If the sync has no pending rows, the update matches nothing and the call still
                // succeeds as far as the SQL goes.
                dataAccessor.Execute([new (commandText, parameters)]);
            } catch {
                throw;
            }
        }
    }
}
