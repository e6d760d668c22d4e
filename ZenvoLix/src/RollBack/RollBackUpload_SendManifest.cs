/*
 * Sets every block of one sync back to 'Pending' with a single UPDATE on zp_Sync_Projects_Blocks
 * keyed on the transfer's SyncID.
 */
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.RollBack
{
    internal class RollBackUpload_SendManifest
        : IRollBackUpload_SendManifest
    {

        #region Private Attributes

        private IDataAccessor dataAccessor;

        #endregion

        #region Constructor

        public RollBackUpload_SendManifest(IDataAccessor _dataAccessor)
        {

            dataAccessor = _dataAccessor;

        }

        #endregion

        #region Public Methods

        public void RollBack(TransferDataModel transferData) {

            try
            {

                List<DataParameter> parameterList = [
                    new DataParameter()
                    {
                        Key = "$syncID",
                        Value = transferData.SyncID
                    }
                ];

                // The statement has the same shape as the SendBlocks rollback but targets
                // 'Pending', so the blocks stay in place and only their state is reset. A sync
                // with no block rows is left unchanged.
                string query = @"
                    UPDATE
                        zp_Sync_Projects_Blocks
                    SET
                        BlockStatus = 'Pending'
                    WHERE
                        SyncID = $syncID
                    ;";

                dataAccessor.Execute([
                    new DataRequest(
                        query: query,
                        parameters: parameterList)
                ]);


            }
            catch {

                // Failures are rethrown unchanged to the caller.
                throw;

            }

        }

        #endregion

    }
}
