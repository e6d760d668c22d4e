/*
 * Reads the projects to watch from the zp_Projects table and turns each row into a ProjectData of
 * ID, user token and local root folder; ProjectWatchManager calls GetPaths on each refresh and
 * matches the result by ProjectID against its active watchers.
 */
using System.Data;
using LorraLix.DataAccess;

namespace GalroRel.FileWatching
{
    /// <summary>
    /// Grabs a list of the current project paths to monitor on the file system
    /// </summary>
    internal class RetrieveWatcherPaths : IRetrieveWatcherProjects
    {
        private readonly IDataAccessor _dataAccessor;

        /// <summary>
        /// Initialize
        /// </summary>
        public RetrieveWatcherPaths(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Grab the list of projects which need to be monitored on the file system
        /// </summary>
        /// <returns>List of project identifiers</returns>
        public List<Models.ProjectData> GetPaths()
        {
            // The filter keeps only rows whose MergeProjectID and HistoryProjectID both equal -1
            // and whose ProjectType does not start with DELETE.
            string sql = @"
                SELECT
                    ProjectID,
                    ProjectUserToken,
                    LocalRootFolder
                FROM
                    zp_Projects
                WHERE
                    MergeProjectID = -1
                    AND HistoryProjectID = -1
                    AND ProjectType NOT LIKE 'DELETE%'
                ;";
            try
            {
                List<Models.ProjectData> rtn = [];

                DataSet dataSet = _dataAccessor.Retrieve(new DataRequest(sql, null, null), string.Empty);
                // No result set gives an empty list, so the manager disposes every active watcher
                // on its next pass.
                if (dataSet == null || dataSet.Tables.Count == 0)
                {
                    return [];
                }

                foreach (DataRow dr in dataSet.Tables[0].Rows)
                {
                    // A database NULL comes back as DBNull, whose ToString gives an empty string,
                    // so such a row is still added with that empty value.
                    string? projectID = dr["ProjectID"].ToString();
                    if (projectID != null)
                    {
                        string? projectUserToken = dr["ProjectUserToken"].ToString();
                        if (projectUserToken != null)
                        {
                            string? localRootFolder = dr["LocalRootFolder"].ToString();
                            if (localRootFolder != null)
                            {
                                rtn.Add(new Models.ProjectData(projectID, projectUserToken, localRootFolder));
                            }
                        }
                    }
                }

                return rtn;
            }
            catch
            {
                // Errors reach the caller unchanged; ProjectWatchManager.Process logs them and
                // retries after its usual interval.
                throw;
            }
        }
    }
}
