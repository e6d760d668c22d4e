/*
 * Builds the project section of the local sync data. It lists every project whose type does not
 * start with "DELETE", ordered by token, and writes a ushort project count. For each project it
 * writes the uppercased token, then appends the block from each per-project retriever in
 * enumeration order. A failure in any nested retriever is logged there and then logged again here
 * before it is rethrown.
 */
using System.Data;
using LorraLix.DataAccess;
using LorraLix.Logging;

namespace GalroRel.RealtimeSync
{
    internal class LocalDataRetriever_Projects : ILocalDataRetriever
    {
        /// <summary>
        /// The enumeration order sets the order of the blocks inside each project's record, so the
        /// reader must use the same order.
        /// </summary>
        private readonly IEnumerable<ILocalDataRetrieverProject> _projectDataRetrievers;
        private readonly IDataAccessor _dataAccessor;
        private readonly ILogger _logger;

        public LocalDataRetriever_Projects(
            IEnumerable<ILocalDataRetrieverProject> _projectDataRetrievers,
            IDataAccessor _dataAccessor,
            ILogger _logger
        ) {
            this._projectDataRetrievers = _projectDataRetrievers;
            this._dataAccessor = _dataAccessor;
            this._logger = _logger;
        }

        public byte[] RetrieveLocalData() {
            // The filter uses LIKE 'DELETE%', so any project type that starts with DELETE is
            // excluded; the ORDER BY keeps the output order stable between runs.
            const string queryData =
                @"
                SELECT
                    ProjectUserToken
                FROM
                    zp_Projects
                WHERE
                    ProjectType NOT LIKE 'DELETE%'
                ORDER BY
                    ProjectUserToken
                ;";

            try {
                DataSet dataSet = this._dataAccessor.Retrieve(
                    new DataRequest(queryData)
                );

                if (dataSet == null || dataSet.Tables.Count == 0) throw new InvalidOperationException("Unable to retrieve project data.");

                using (MemoryStream write = new MemoryStream()) {
                    using (BinaryWriter writer = new BinaryWriter(write)) {
                        // A project count above 65535 wraps when it is cast to ushort.
                        writer.Write((ushort)dataSet.Tables[0].Rows.Count);
                        foreach (DataRow row in dataSet.Tables[0].Rows) {
                            string projectUserToken = row["ProjectUserToken"].ToString() ?? throw new InvalidOperationException("No ProjectUserToken column found.");

                            // The token is uppercased only in the output; the nested queries below
                            // receive the stored spelling.
                            writer.Write(projectUserToken.ToUpper());

                            foreach (ILocalDataRetrieverProject projectRetriever in this._projectDataRetrievers) {
                                // Write(byte[]) adds the bytes with no length prefix, so the
                                // reader must walk each nested block through its own count and row
                                // layout to find where the next one starts.
                                writer.Write(projectRetriever.RetrieveLocalData(projectUserToken));
                            }
                        }
                    }

                    return write.ToArray();
                }
            }
            catch {
                try { this._logger.Log("Error: Realtime data. Unable to get project data."); } catch { }
                throw;
            }
        }
    }
}
