/*
 * Serializes the latest transfer state for one project into a byte block. A sync row is included
 * when the row itself changed in the current window (from REALTIMESYNC, inclusive, to
 * REALTIMESYNCPENDING, exclusive), or when a status or error row was created in that window. The
 * block is a ushort count, either 0 or 1, then the transfer token and error code as strings,
 * stage, value and max as four-byte ints, and the error message as a string. Failures are logged
 * and rethrown.
 */
using System.Data;
using LorraLix.DataAccess;
using LorraLix.Logging;

namespace GalroRel.RealtimeSync
{
    internal class LocalDataRetrieverProject_Transfers : ILocalDataRetrieverProject
    {
        private readonly IDataAccessor _dataAccessor;
        private readonly ILogger _logger;

        public LocalDataRetrieverProject_Transfers(
            IDataAccessor _dataAccessor,
            ILogger _logger
        ) {
            this._dataAccessor = _dataAccessor;
            this._logger = _logger;
        }

        public byte[] RetrieveLocalData(string projectUserToken) {
            // The LEFT JOINs keep sync rows that have no status or error rows; IFNULL fills -1 or
            // an empty string so the int parsing below still succeeds. A missing CreateDate is
            // replaced by a 1900 value that is older than any window, so it only fails that branch
            // of the OR. ORDER BY with LIMIT 1 keeps only the row with the newest status, and rows
            // without a status sort last.
            const string queryData =
                @"
                SELECT
                    syncs.TransferToken,
                    syncs.ErrorCode,
                    IFNULL(syncStatus.SyncStatusID, -1) AS Stage,
                    IFNULL(syncStatus.Value, -1) AS Value,
                    IFNULL(syncStatus.MaxValue, -1) AS Max,
                    IFNULL(syncErrors.Error, '') AS ErrorMessage
                FROM
                    zp_Projects AS project
                    INNER JOIN zp_Sync_Projects AS syncs
                        ON syncs.ProjectID = project.ProjectID
                    LEFT JOIN zp_Sync_Projects_Status AS syncStatus
                        ON syncStatus.SyncID = syncs.SyncID
                    LEFT JOIN zp_Sync_Projects_Errors AS syncErrors
                        ON syncErrors.SyncID = syncs.SyncID
                    CROSS JOIN zp_Settings AS lastSync
                    CROSS JOIN zp_Settings AS startSync
                WHERE
                    project.ProjectUserToken = $projectUserToken
                    AND lastSync.SettingName = 'REALTIMESYNC'
                    AND startSync.SettingName = 'REALTIMESYNCPENDING'
                    AND
                        (
                            (
                                syncs.ModifyDate >= lastSync.SettingValue
                                AND syncs.ModifyDate < startSync.SettingValue
                            )
                            OR
                            (
                                IFNULL(syncStatus.CreateDate, '1900-01-01 00:00:00.000') >= lastSync.SettingValue
                                AND IFNULL(syncStatus.CreateDate, '1900-01-01 00:00:00.000') < startSync.SettingValue
                            )
                            OR
                            (
                                IFNULL(syncErrors.CreateDate, '1900-01-01 00:00:00.000') >= lastSync.SettingValue
                                AND IFNULL(syncErrors.CreateDate, '1900-01-01 00:00:00.000') < startSync.SettingValue
                            )
                        )
                ORDER BY
                    IFNULL(syncStatus.CreateDate, '1900-01-01 00:00:00.000') DESC
                LIMIT 1
                ;";

            try {
                List<DataParameter> dataParameters = [
                    new() {
                        Key = "$projectUserToken",
                        Value = projectUserToken
                    }
                ];

                DataSet dataSet = this._dataAccessor.Retrieve(
                    new DataRequest(queryData, dataParameters)
                );

                // Because of LIMIT 1, the table holds either zero rows or one.
                if (dataSet == null || dataSet.Tables.Count == 0) throw new InvalidOperationException("Unable to retrieve project transfer data.");

                using (MemoryStream write = new MemoryStream()) {
                    using (BinaryWriter writer = new BinaryWriter(write)) {
                        // Written as 0 or 1 here, since the query returns at most one row.
                        writer.Write((ushort)dataSet.Tables[0].Rows.Count);
                        foreach (DataRow row in dataSet.Tables[0].Rows) {
                            string transferToken = row["TransferToken"].ToString() ?? throw new InvalidOperationException("No TransferToken column found.");
                            string errorCode = row["ErrorCode"].ToString() ?? throw new InvalidOperationException("No ErrorCode column found.");

                            // Stage, Value and Max must parse as Int32; the -1 fill-ins pass, but
                            // a non-integer stored value throws and aborts the block.
                            if (!int.TryParse(row["Stage"].ToString(), out int syncStage)) throw new InvalidOperationException("No Stage column found.");
                            if (!int.TryParse(row["Value"].ToString(), out int syncValue)) throw new InvalidOperationException("No Value column found.");
                            if (!int.TryParse(row["Max"].ToString(), out int syncMax)) throw new InvalidOperationException("No Max column found.");

                            string syncError = row["ErrorMessage"].ToString() ?? throw new InvalidOperationException("No ErrorMessage column found.");

                            writer.Write(transferToken);
                            writer.Write(errorCode);

                            // Each int is written as four little-endian bytes with no prefix; for
                            // example, -1 becomes FF FF FF FF.
                            writer.Write(syncStage);
                            writer.Write(syncValue);
                            writer.Write(syncMax);

                            writer.Write(syncError);
                        }
                    }

                    // Row layout: two length-prefixed strings, three four-byte ints, then one
                    // length-prefixed string.
                    return write.ToArray();
                }
            }
            catch {
                try { this._logger.Log("Error: Realtime data. Unable to get local transfer records."); } catch { }
                throw;
            }
        }
    }
}
