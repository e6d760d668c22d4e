/*
 * Reports whether a full check is flagged for a project by reading its FullCheck column. Any value
 * other than the text "0" counts as scheduled.
 */
using System.Collections.Generic;
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FullChecking
{
    internal class FullCheckScheduled : IFullCheckScheduled
    {
        private IDataAccessor dataAccessor;

        public FullCheckScheduled(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        public bool IsScheduled(ProjectData projectData)
        {
            try
            {
                string query = @"
                    SELECT
                        FullCheck
                    FROM
                        zp_Projects
                    WHERE
                        ProjectID = $projectID
                    ;";

                List<DataParameter> parameter = new List<DataParameter>
                {
                    new DataParameter { Key = "$projectID", Value = projectData.ProjectID },
                };
                // A missing table or a missing project row counts as not scheduled.
                var data = dataAccessor.Retrieve(new DataRequest(query, parameter));
                if (data == null || data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0)
                {
                    return false;
                }

                string value = data.Tables[0].Rows[0]["FullCheck"].ToString();
                if (value == null)
                {
                    return false;
                }
                return value != "0";
            }
            catch
            {
                // Any database error is swallowed and treated as not scheduled, so a failing query
                // skips the full check instead of raising an exception.
                return false;
            }
        }
    }
}
