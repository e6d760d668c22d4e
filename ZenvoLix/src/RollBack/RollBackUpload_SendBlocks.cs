/*
 * Resets the status of every block in one sync to 'ManifestSent', whatever status they currently
 * hold, with a single UPDATE keyed on the transfer's SyncID.
 */
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.RollBack
{
    internal class RollBackUpload_SendBlocks
        : IRollBackUpload_SendBlocks
    {

        #region Private Attributes

        private IDataAccessor dataAccessor;

        #endregion

        #region Constructor

        public RollBackUpload_SendBlocks(IDataAccessor _dataAccessor)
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

                // Only BlockStatus changes and the block rows stay, unlike the manifest rollback,
                // which deletes them. Rows of other syncs keep their status, and a sync with no
                // blocks is left as it is.
                string query = @"
                    UPDATE
                        zp_Sync_Projects_Blocks
                    SET
                        BlockStatus = 'ManifestSent'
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

                // Errors from Execute reach the caller unchanged.
                throw;

            }

        }

        #endregion

    }
}
