/*
 * Serializes one project's BravoVan items into a byte block, using only items the user modified
 * inside the current sync window. The window runs from the REALTIMESYNC setting, inclusive, up to
 * the REALTIMESYNCPENDING setting, exclusive. The block starts with a ushort row count, followed
 * by eight length-prefixed strings for each row. Any failure is logged and rethrown.
 */
using System.Data;
using LorraLix.DataAccess;
using LorraLix.Logging;

namespace GalroRel.RealtimeSync
{
    internal class LocalDataRetrieverProject_BravoVans : ILocalDataRetrieverProject
    {
        private readonly IDataAccessor _dataAccessor;
        private readonly ILogger _logger;

        public LocalDataRetrieverProject_BravoVans(
            IDataAccessor _dataAccessor,
            ILogger _logger
        ) {
            this._dataAccessor = _dataAccessor;
            this._logger = _logger;
        }

        public byte[] RetrieveLocalData(string projectUserToken) {
            // The two zp_Settings cross joins each narrow to one named row, giving the lower and
            // upper bounds of the window. Because the upper bound is exclusive, an item modified
            // exactly at the pending time is left for the next window.
            const string queryData =
                @"
                SELECT
                    packs.BravoVanToken,
                    items.ItemData,
                    items.ExtraData,
                    items.ItemType,
                    items.Status,
                    items.UniqueAccess,
                    items.AddedOn,
                    items.AddedBy
                FROM
                    zp_Projects AS projects
                    INNER JOIN zp_Projects_BravoVans AS packs
                        ON packs.ProjectID = projects.ProjectID
                    INNER JOIN zp_Projects_BravoVans_Items AS items
                        ON items.BravoVanID = packs.BravoVanID
                    CROSS JOIN zp_Settings AS lastSync
                    CROSS JOIN zp_Settings AS startSync
                WHERE
                    projects.projectUserToken = $projectUserToken
                    AND lastSync.SettingName = 'REALTIMESYNC'
                    AND startSync.SettingName = 'REALTIMESYNCPENDING'
                    AND items.UserModified = 1
                    AND items.ModifyDate >= lastSync.SettingValue
                    AND items.ModifyDate < startSync.SettingValue
                ;";

            try {
                List<DataParameter> dataParameters = [
                    new() {
                        // The token is bound as a parameter, so its value is never spliced into
                        // the SQL text.
                        Key = "$projectUserToken",
                        Value = projectUserToken
                    }
                ];

                DataSet dataSet = this._dataAccessor.Retrieve(
                    new DataRequest(queryData, dataParameters)
                );

                // An empty result still produces a table, so zero matching items gives a valid
                // block holding only the count 0.
                if (dataSet == null || dataSet.Tables.Count == 0) throw new InvalidOperationException("Unable to retrieve project BravoVan data.");

                using (MemoryStream write = new MemoryStream()) {
                    using (BinaryWriter writer = new BinaryWriter(write)) {
                        // The count is stored in two bytes, so a row count above 65535 wraps
                        // (65536 is written as 0) while every row is still written.
                        writer.Write((ushort)dataSet.Tables[0].Rows.Count);
                        foreach (DataRow row in dataSet.Tables[0].Rows) {
                            // A NULL column value arrives as DBNull, whose ToString gives an empty
                            // string, so NULLs are written as empty strings.
                            string bravoVanToken = row["BravoVanToken"].ToString() ?? throw new InvalidOperationException("No BravoVanToken column found.");
                            string itemData = row["ItemData"].ToString() ?? throw new InvalidOperationException("No ItemData column found.");
                            string extraData = row["ExtraData"].ToString() ?? throw new InvalidOperationException("No ExtraData column found.");
                            string itemType = row["ItemType"].ToString() ?? throw new InvalidOperationException("No ItemType column found.");
                            string status = row["Status"].ToString() ?? throw new InvalidOperationException("No Status column found.");
                            string uniqueAccess = row["UniqueAccess"].ToString() ?? throw new InvalidOperationException("No UniqueAccess column found.");
                            string addedOn = row["AddedOn"].ToString() ?? throw new InvalidOperationException("No AddedOn column found.");
                            string addedBy = row["AddedBy"].ToString() ?? throw new InvalidOperationException("No AddedBy column found.");

                            // Only the BravoVanToken and AddedBy values are uppercased; the other
                            // fields are written exactly as stored.
                            writer.Write(bravoVanToken.ToUpper());
                            // The write order of these eight fields is the record layout the
                            // receiving side must read back.
                            writer.Write(itemData);
                            writer.Write(extraData);
                            writer.Write(itemType);
                            writer.Write(status);
                            writer.Write(uniqueAccess);
                            writer.Write(addedOn);
                            writer.Write(addedBy.ToUpper());
                        }
                    }

                    // ToArray is called after the BinaryWriter has been disposed, which flushes
                    // it; MemoryStream.ToArray still works on a closed stream.
                    return write.ToArray();
                }
            }
            catch {
                try { this._logger.Log("Error: Realtime data. Unable to get local bravovan data."); } catch { }
                throw;
            }
        }
    }
}
