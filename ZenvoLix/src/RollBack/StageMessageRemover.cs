/*
 * Deletes the status messages a sync recorded for one named stage. These are the
 * zp_Sync_Projects_Status rows for the transfer's SyncID whose status type, looked up in
 * zp_Sync_Statuses, has the given name. Messages of other stages and of other syncs stay.
 */
using System.Collections.Generic;
using System.Web;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.RollBack
{
    internal class StageMessageRemover
        : IStageMessageRemover
    {

        #region Private Attributes

        private IDataAccessor dataAccessor;

        #endregion

        #region Constructor

        public StageMessageRemover(IDataAccessor _dataAccessor)
        {

            dataAccessor = _dataAccessor;

        }

        #endregion

        #region Public Methods

        public void RemoveMessages(TransferDataModel transferData, string stageName) {

            try
            {

                // The subquery joins each status row to its type so it can filter by name. It also
                // joins to zp_Sync_Projects, so only rows whose sync exists there are picked, and
                // the outer DELETE then removes those IDs.
                string query = @"
                DELETE
                FROM
                    zp_Sync_Projects_Status
                WHERE
                    SyncProjectStatusID IN
                        (
                            SELECT
                                status.SyncProjectStatusID
                            FROM
                                zp_Sync_Statuses AS statusTypes
                                INNER JOIN zp_Sync_Projects_Status AS status
                                    ON status.SyncStatusID = statusTypes.SyncStatusID
                                INNER JOIN zp_Sync_Projects AS syncs
                                    ON syncs.SyncID = status.SyncID
                            WHERE
                                statusTypes.StatusName = $statusName
                                AND syncs.SyncID = $syncID
                        )
                ;";

                List<DataParameter> parameterList = [
                    new DataParameter()
                    {
                        // stageName is compared to StatusName with a plain = and without the UPPER
                        // used for file names, so case handling is left to the database. An
                        // unknown name deletes nothing.
                        Key = "$statusName",
                        Value = stageName
                    },
                    new DataParameter()
                    {
                        Key = "$syncID",
                        Value = transferData.SyncID
                    }
                ];

                dataAccessor.Execute([
                    new DataRequest(
                        query: query,
                        parameters: parameterList)
                ]);

            }
            catch {

                throw;

            }

        }

        #endregion

    }
}
