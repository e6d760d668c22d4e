/*
 * Writes a timestamp into a named zp_Settings row, such as the REALTIMESYNC or REALTIMESYNCPENDING
 * bounds that the retrievers read, and reports the outcome as a bool instead of an exception.
 */
using LorraLix.DataAccess;

namespace GalroRel.RealtimeSync
{
    internal class LocalSyncTimeUpdater : ILocalSyncTimeUpdater
    {
        private readonly IDataAccessor _dataAccessor;

        public LocalSyncTimeUpdater(
            IDataAccessor _dataAccessor
        ) {
            this._dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Returns true whenever Execute does not throw, including when no row has that SettingName
        /// and nothing is changed.
        /// </summary>
        public bool Update(string timeKey, DateTime time) {
            try {
                const string queryData =
                    @"
                    UPDATE
                        zp_Settings
                    SET
                        SettingValue = $syncTime
                    WHERE
                        SettingName = $timeKey
                    ;";

                List<DataParameter> dataParameters = [
                    new() {
                        // The fixed-width, zero-padded, 24-hour format keeps stored times in the
                        // same order as strings as they are in time; this matters because the
                        // retrievers compare ModifyDate against these values. The DateTime is
                        // formatted as given, with no time-zone conversion.
                        Key = "$syncTime",
                        Value = time.ToString("yyyy-MM-dd HH:mm:ss.fff")
                    },
                    new() {
                        Key = "$timeKey",
                        Value = timeKey
                    }
                ];

                this._dataAccessor.Execute([new DataRequest(queryData, dataParameters)]);
            }
            catch {
                // Any failure becomes false and is not logged.
                return false;
            }

            return true;
        }
    }
}
