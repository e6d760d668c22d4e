/*
 * Reads a project's Full Check flag from zp_Projects by its project user token. The blocking and
 * awaitable versions share one parameterised query and the injected data accessor. Both report the
 * flag as on only when exactly one row matches and it holds "1".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorraLix.DataAccess;

namespace GalmeFen.Storage
{
    public class FullCheckStatusLocal : IFullCheckStatusLocal
    {
        private IDataAccessor dataAccessor;

        public FullCheckStatusLocal(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }


        #region Retrieve Full Check Status

        /// <summary>
        /// The token is bound through the $projectUserToken parameter rather than spliced into the
        /// SQL text.
        /// </summary>
        private const string _retrieveFullCheckStatusSQL = @"
                    SELECT
                        FullCheck
                    FROM
                        zp_Projects
                    WHERE
                        ProjectUserToken = $projectUserToken
                    ;";

        /// <summary>
        /// Is Full Check active for project?
        /// </summary>
        /// <param name="projectUserToken">Project User Token</param>
        /// <returns></returns>
        public bool IsActive(string projectUserToken)
        {
            try
            {
                var statusTable = dataAccessor.Retrieve(
                        new DataRequest(_retrieveFullCheckStatusSQL,
                            new List<DataParameter>() {
                                new DataParameter { Key = "$projectUserToken", Value = projectUserToken },
                            })
                        , "");

                // An unknown token returns no rows and a token shared by several projects returns
                // more than one; both cases give false.
                if ((statusTable.Tables.Count > 0) && (statusTable.Tables[0].Rows.Count == 1))
                {
                    // The column is compared as text, so only a value that renders as "1" counts;
                    // a database null becomes an empty string and reads as false.
                    return statusTable.Tables[0].Rows[0]["FullCheck"].ToString() == "1";
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Is Full Check active for project?
        /// </summary>
        /// <param name="projectUserToken">Project User Token</param>
        /// <returns></returns>
        public async Task<bool> IsActiveAsync(string projectUserToken)
        {
            try
            {
                var statusTable = await dataAccessor.RetrieveAsync(
                        new DataRequest(_retrieveFullCheckStatusSQL,
                            new List<DataParameter>() {
                                new DataParameter { Key = "$projectUserToken", Value = projectUserToken },
                            })
                        , "");

                // Same test as IsActive in one expression; && short-circuits, so Rows[0] is read
                // only once exactly one row is known to exist.
                return ((statusTable.Tables.Count > 0) && (statusTable.Tables[0].Rows.Count == 1) && (statusTable.Tables[0].Rows[0]["FullCheck"].ToString() == "1"));
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
