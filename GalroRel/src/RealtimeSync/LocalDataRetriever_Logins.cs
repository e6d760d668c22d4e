/*
 * Serializes the logins the user changed during the current sync window (from REALTIMESYNC,
 * inclusive, to REALTIMESYNCPENDING, exclusive) as a ushort count followed by one length-prefixed
 * "token|status" string per login. Failures are logged and rethrown.
 */
using System.Data;
using LorraLix.DataAccess;
using LorraLix.Logging;

namespace GalroRel.RealtimeSync
{
    internal class LocalDataRetriever_Logins : ILocalDataRetriever
    {
        private readonly IDataAccessor _dataAccessor;
        private readonly ILogger _logger;

        public LocalDataRetriever_Logins(
            IDataAccessor _dataAccessor,
            ILogger _logger
        ) {
            this._dataAccessor = _dataAccessor;
            this._logger = _logger;
        }

        public byte[] RetrieveLocalData() {
            // The token and status are joined into one string with a "|" separator in SQL; if
            // either of them is NULL, the || result is NULL.
            const string queryData =
                @"
                SELECT
                    logins.LoginToken || '|' || logins.Status AS LoginData
                FROM
                    zp_Logins AS logins
                    CROSS JOIN zp_Settings AS lastSync
                    CROSS JOIN zp_Settings AS startSync
                WHERE
                    lastSync.SettingName = 'REALTIMESYNC'
                    AND startSync.SettingName = 'REALTIMESYNCPENDING'
                    AND logins.ModifyDate >= lastSync.SettingValue
                    AND logins.ModifyDate < startSync.SettingValue
                    AND logins.UserModified = 1
                ;";

            try {
                DataSet dataSet = this._dataAccessor.Retrieve(
                    new DataRequest(queryData)
                );

                // Zero changed logins is valid and gives a two-byte block holding a count of 0.
                if (dataSet == null || dataSet.Tables.Count == 0) throw new InvalidOperationException("Unable to retrieve login data.");

                using (MemoryStream write = new MemoryStream()) {
                    using (BinaryWriter writer = new BinaryWriter(write)) {
                        // A login count above 65535 wraps when it is cast to ushort.
                        writer.Write((ushort)dataSet.Tables[0].Rows.Count);
                        foreach (DataRow row in dataSet.Tables[0].Rows) {
                            // A NULL LoginData reaches here as DBNull and is written as an empty
                            // string.
                            string loginData = row["LoginData"].ToString() ?? throw new InvalidOperationException("No LoginData column found.");
                            writer.Write(loginData);
                        }

                        // Unlike the sibling retrievers, this returns while the writer is still
                        // open; BinaryWriter writes straight to the MemoryStream, so the array
                        // already holds every row.
                        return write.ToArray();
                    }
                }
            }
            catch {
                try { this._logger.Log("Error: Realtime data. Unable to get login data."); } catch { }
                throw;
            }
        }
    }
}
