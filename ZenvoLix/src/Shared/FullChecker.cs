using System.Data;
using LorraLix.DataAccess;
using ZenvoLix.Transfer.Models;
using System.Collections.Generic;

namespace ZenvoLix.Transfer.Shared
{
    /// <summary>
    /// This class is used to manage the full static check.
    /// </summary>
    class FullChecker : IFullChecker
    {
        private IDataAccessor dataAccessor;



        /// <summary>
        /// Constructor with required dependencies.
        /// </summary>
        /// <param name="_dataAccessor">The global IDataAccessor object.</param>
        public FullChecker(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Start a new full check.
        /// </summary>
        /// <param name="transferData">Data object for syncing.</param>
        public void Start(TransferDataModel transferData)
        {
            // Starting a scan only raises the FullCheck flag on the project row; the scan itself
            // is expected to clear it, which IsActive then observes.
            string query =
                """

                UPDATE
                    zp_Projects
                SET
                    FullCheck = 1
                WHERE
                    ProjectID = $projectID
                ;
                """;

            // With no matching ProjectID the update touches nothing and IsActive will keep
            // returning false.
            List<DataParameter> parameters =
            [
                new DataParameter { Key = "$projectID", Value = transferData.ProjectID },
            ];

            try
            {
                dataAccessor.Execute([new DataRequest(query, parameters)]);
            }
            catch
            {
                throw;
            }
        }



        /// <summary>
        /// Check if the full check is still active.
        /// </summary>
        /// <param name="transferData">Data object for syncing.</param>
        public bool IsActive(TransferDataModel transferData)
        {
            string query =
                """

                SELECT
                    FullCheck
                FROM
                    zp_Projects
                WHERE
                    ProjectID = $projectID
                ;
                """;

            List<DataParameter> parameters =
            [
                new DataParameter { Key = "$projectID", Value = transferData.ProjectID },
            ];

            try
            {
                DataSet? recordset = dataAccessor.Retrieve(new DataRequest(query, parameters));
                // Active only when exactly one project row exists and its flag reads "1"; a
                // missing project, duplicate rows, null or any other value count as inactive.
                return recordset != null && recordset.Tables.Count > 0 && recordset.Tables[0].Rows.Count == 1 && recordset.Tables[0].Rows[0]["FullCheck"].ToString() == "1";
            }
            catch
            {
                throw;
            }
        }
    }
}
