/*
 * Reports whether any realtime sync has ever completed by checking whether the REALTIMESYNC
 * setting still holds its 1900 starting value. The result is written as a single bool byte with no
 * count prefix.
 */
using System.Data;
using LorraLix.DataAccess;
using LorraLix.Logging;

namespace GalroRel.RealtimeSync
{
    internal class LocalDataRetriever_FirstSync : ILocalDataRetriever
    {
        private readonly IDataAccessor _dataAccessor;
        private readonly ILogger _logger;

        public LocalDataRetriever_FirstSync(
            IDataAccessor _dataAccessor,
            ILogger _logger
        ) {
            this._dataAccessor = _dataAccessor;
            this._logger = _logger;
        }

        public byte[] RetrieveLocalData() {
            // The 1900 value counts as "never synced"; any other stored value, including NULL,
            // makes IsFirstSync 0.
            const string queryData =
                @"
                SELECT
                    CASE
                        WHEN SettingValue = '1900-01-01 00:00:00.000' THEN
                            1
                        ELSE
                            0
                        END AS IsFirstSync
                FROM
                    zp_Settings
                WHERE
                    SettingName = 'REALTIMESYNC'
                ;";

            try {
                DataSet dataSet = this._dataAccessor.Retrieve(
                    new DataRequest(queryData)
                );

                // A missing REALTIMESYNC row is an error here, unlike the list retrievers, where
                // zero rows is valid.
                if (dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0) throw new InvalidOperationException("Unable to retrieve first sync data.");

                // Only the first row's first column is read; any further REALTIMESYNC rows are
                // ignored.
                string isFirstSyncValue = dataSet.Tables[0].Rows[0][0].ToString() ?? throw new InvalidOperationException("No first sync data row found.");

                using (MemoryStream write = new MemoryStream()) {
                    using (BinaryWriter writer = new BinaryWriter(write)) {
                        // BinaryWriter writes a bool as one byte, 1 or 0, so the block is always
                        // exactly one byte long.
                        writer.Write(isFirstSyncValue == "1");

                        return write.ToArray();
                    }
                }
            }
            catch {
                try { this._logger.Log("Error: Realtime data. Unable to check first sync."); } catch { }
                throw;
            }
        }
    }
}
