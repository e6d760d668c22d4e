/*
 * Clears the block records of one sync by deleting every zp_Sync_Projects_Blocks row that carries
 * the transfer's SyncID, through the injected data accessor.
 */
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.RollBack
{
    internal class RollBackUpload_BuildManifest
        : IRollBackUpload_BuildManifest
    {

        #region Private Attributes

        private IDataAccessor dataAccessor;

        #endregion

        #region Constructor

        public RollBackUpload_BuildManifest(IDataAccessor _dataAccessor)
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

                // All block rows for this sync are removed, whatever their BlockStatus. Rows of
                // other syncs are untouched, and if none exist the DELETE removes nothing.
                string query = @"
                    DELETE
                    FROM
                        zp_Sync_Projects_Blocks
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

                // The bare throw passes any database error to the caller with its original stack,
                // so a failed rollback is reported instead of hidden.
                throw;

            }

        }

        #endregion

    }
}
