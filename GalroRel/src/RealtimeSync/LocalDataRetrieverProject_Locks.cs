/*
 * Serializes one project's locks changed by the user during the current sync window (from
 * REALTIMESYNC, inclusive, to REALTIMESYNCPENDING, exclusive) into a byte block. The block holds a
 * ushort row count, then each lock's Value as a string, LockType as a ushort and Status as a
 * string. Failures are logged and rethrown.
 */
using System.Data;
using LorraLix.DataAccess;
using LorraLix.Logging;

namespace GalroRel.RealtimeSync
{
    internal class LocalDataRetrieverProject_Locks : ILocalDataRetrieverProject
    {
        private readonly IDataAccessor _dataAccessor;
        private readonly ILogger _logger;

        public LocalDataRetrieverProject_Locks(
            IDataAccessor _dataAccessor,
            ILogger _logger
        ) {
            this._dataAccessor = _dataAccessor;
            this._logger = _logger;
        }

        public byte[] RetrieveLocalData(string projectUserToken) {
            const string queryData =
                @"
                SELECT
                    locks.Value,
                    locks.LockType,
                    locks.Status
                FROM
                    zp_Projects AS projects
                    INNER JOIN zp_Projects_Locks AS locks
                        ON locks.ProjectID = projects.ProjectID
                    CROSS JOIN zp_Settings AS lastSync
                    CROSS JOIN zp_Settings AS startSync
                WHERE
                    projects.ProjectUserToken = $projectUserToken
                    AND lastSync.SettingName = 'REALTIMESYNC'
                    AND startSync.SettingName = 'REALTIMESYNCPENDING'
                    AND locks.UserModified = 1
                    AND locks.ModifyDate >= lastSync.SettingValue
                    AND locks.ModifyDate < startSync.SettingValue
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

                // A project with no changed locks still yields a two-byte block holding a count of
                // 0.
                if (dataSet == null || dataSet.Tables.Count == 0) throw new InvalidOperationException("Unable to retrieve project lock data.");

                using (MemoryStream write = new MemoryStream()) {
                    using (BinaryWriter writer = new BinaryWriter(write)) {
                        // A row count above 65535 wraps when it is cast to ushort.
                        writer.Write((ushort)dataSet.Tables[0].Rows.Count);
                        foreach (DataRow row in dataSet.Tables[0].Rows) {
                            string value = row["Value"].ToString() ?? throw new InvalidOperationException("No Value column found.");
                            // LockType must parse as a ushort (0 to 65535); a NULL, negative or
                            // larger value throws, which aborts the whole block.
                            if (!ushort.TryParse(row["LockType"].ToString(), out ushort lockType)) throw new InvalidOperationException("No LockType column found.");
                            string status = row["Status"].ToString() ?? throw new InvalidOperationException("No Status column found.");

                            writer.Write(value);
                            // Written as two raw little-endian bytes with no length prefix, unlike
                            // the two string fields around it.
                            writer.Write(lockType);
                            writer.Write(status);
                        }
                    }

                    // Each row is 2 bytes for the lock type plus two length-prefixed strings; the
                    // two-byte count is written first.
                    return write.ToArray();
                }
            }
            catch {
                try { this._logger.Log("Error: Realtime data. Unable to get local locks."); } catch { }
                throw;
            }
        }
    }
}
