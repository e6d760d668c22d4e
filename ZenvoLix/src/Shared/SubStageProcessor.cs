/*
 * Keeps a per-sync log of stage progress messages in zp_Sync_Projects_Status. AddMessage tags each
 * new row with whichever of the sync's client and server statuses ranks later by OrderBy, and it
 * skips a row identical to one already stored. ClearMessages deletes every logged row whose status
 * ranks at or beyond the sync's current latest status. Both methods key on transferData.SyncID and
 * run one statement through the shared data accessor, rethrowing any failure.
 */
using System;
using System.Collections.Generic;
using LorraLix.DataAccess;
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    /// <summary>
    /// This class is used to process the sub stage.
    /// </summary>
    class SubStageProcessor : ISubStageProcessor
    {
        /// <summary>
        /// Injected accessor used by both methods.
        /// </summary>
        private IDataAccessor dataAccessor;



        /// <summary>
        /// Constructor with required dependencies.
        /// </summary>
        /// <param name="_dataAccessor">The global IDataAccessor object.</param>
        public SubStageProcessor(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Add a message.
        /// </summary>
        /// <param name="transferData">Data object for syncing.</param>
        /// <param name="description">The new stage.</param>
        /// <param name="maxValue">The stage max value.</param>
        /// <param name="currentValue">The stage current value.</param>
        public void AddMessage(TransferDataModel transferData, string description, int maxValue, int currentValue)
        {
            // Both inner joins must match a row in zp_Sync_Statuses for the sync's TransferType,
            // one for TransferStatus with IsClient = 1 and one for ServerTransferStatus with
            // IsClient = 0. If either status name has no match, the SELECT returns nothing and no
            // message is stored. The CASE picks the status with the higher OrderBy, and a tie goes
            // to the client. For example, client OrderBy 3 and server OrderBy 5 give the server's
            // SyncStatusID. NOT EXISTS skips the insert when a row with the same status,
            // description, value and max value already exists, so repeated polls with unchanged
            // progress add no rows.
            string query =
                """

                INSERT INTO zp_Sync_Projects_Status (SyncID, SyncStatusID, Description, Value, MaxValue, CreateDate)
                SELECT
                    sync.SyncID,
                    CASE
                        WHEN clientStatus.OrderBy >= serverStatus.OrderBy THEN
                            clientStatus.SyncStatusID
                        ELSE
                            serverStatus.SyncStatusID
                        END,
                    $description,
                    $currentValue,
                    $maxValue,
                    $createDate
                FROM
                    zp_Sync_Projects AS sync
                    INNER JOIN zp_Sync_Statuses AS clientStatus
                        ON clientStatus.SyncType = sync.TransferType
                        AND clientStatus.StatusName = sync.TransferStatus
                        AND clientStatus.IsClient = 1
                    INNER JOIN zp_Sync_Statuses AS serverStatus
                        ON serverStatus.SyncType = sync.TransferType
                        AND serverStatus.StatusName = sync.ServerTransferStatus
                        AND serverStatus.IsClient = 0
                WHERE
                    sync.SyncID = $syncID
                    AND NOT EXISTS
                        (
                            SELECT
                                1
                            FROM
                                zp_Sync_Projects_Status AS existing
                            WHERE
                                existing.SyncID = sync.SyncID
                                AND existing.SyncStatusID =
                                    CASE
                                        WHEN clientStatus.OrderBy >= serverStatus.OrderBy THEN
                                            clientStatus.SyncStatusID
                                        ELSE
                                            serverStatus.SyncStatusID
                                        END
                                AND existing.Description = $description
                                AND existing.Value = $currentValue                
                                AND existing.MaxValue = $maxValue
                        )
                ;
                """;

            // The integers are sent as their decimal text and compared against stored Value and
            // MaxValue in the duplicate check. CreateDate is the current UTC time.
            List<DataParameter> parameters =
            [
                new DataParameter { Key = "$syncID", Value = transferData.SyncID },
                new DataParameter { Key = "$description", Value = description },
                new DataParameter { Key = "$maxValue", Value = maxValue.ToString() },
                new DataParameter { Key = "$currentValue", Value = currentValue.ToString() },
                new DataParameter { Key = "$createDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
            ];

            try
            {
                // The duplicate check and the insert run as a single statement.
                dataAccessor.Execute([new DataRequest(query, parameters)]);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Clear the messages.
        /// </summary>
        /// <param name="transferData">Data object for syncing.</param>
        public void ClearMessages(TransferDataModel transferData)
        {
            // The inner subquery joins the sync to its client and server statuses, orders them by
            // OrderBy descending and keeps one, the latest. The outer subquery then collects every
            // status of the same TransferType whose OrderBy is at or above that. For example,
            // client OrderBy 2 and server OrderBy 4 make 4 the latest, so messages tagged with
            // statuses at OrderBy 4 or higher are deleted and those at 2 or 3 remain. If neither
            // status name matches, the IN list is empty and nothing is deleted.
            string query =
                """

                DELETE
                FROM
                    zp_Sync_Projects_Status
                WHERE
                    SyncID = $syncID
                    AND SyncStatusID IN
                        (
                            SELECT
                                allStatuses.SyncStatusID
                            FROM
                                zp_Sync_Statuses AS allStatuses
                                INNER JOIN
                                    (       
                                        SELECT
                                            syncStatus.OrderBy,
                                            sync.TransferType
                                        FROM
                                            zp_Sync_Projects AS sync
                                            INNER JOIN zp_Sync_Statuses AS syncStatus
                                                ON sync.TransferType = syncStatus.SyncType
                                                AND (
                                                        (
                                                            sync.TransferStatus = syncStatus.StatusName
                                                            AND syncStatus.Isclient = 1
                                                        )
                                                        OR
                                                        (
                                                            sync.ServerTransferStatus = syncStatus.StatusName
                                                            AND syncStatus.Isclient = 0
                                                        )
                                                    )
                                        WHERE
                                            sync.SyncID = $syncID
                                        ORDER BY
                                            syncStatus.OrderBy DESC
                                        LIMIT 1
                                    ) AS latestStatus
                                    ON allStatuses.SyncType = latestStatus.TransferType
                                    AND allStatuses.OrderBy >= latestStatus.OrderBy
                        )
                ;
                """;

            // Only the sync ID is bound. The subqueries read the statuses straight from the sync's
            // row.
            List<DataParameter> parameters =
            [
                new DataParameter { Key = "$syncID", Value = transferData.SyncID },
            ];

            try
            {
                dataAccessor.Execute([new DataRequest(query, parameters)]);
            }
            catch
            {
                // Failures from the delete reach the caller unchanged.
                throw;
            }
        }
    }
}
