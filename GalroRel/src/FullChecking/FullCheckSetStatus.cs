/*
 * Sets or clears a project's FullCheck flag with one update sent straight through
 * IDataAccessor.Execute.
 */
using System.Collections.Generic;
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FullChecking
{
    /// <summary>
    /// Writes the FullCheck flag read by FullCheckScheduled.
    /// </summary>
    internal class FullCheckSetStatus : IFullCheckSetStatus
    {
        private IDataAccessor dataAccessor;

        public FullCheckSetStatus(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        public void SetStatus(ProjectData projectData, bool status)
        {
            try
            {
                string query = @"
                    UPDATE
                        zp_Projects
                    SET
                        FullCheck = $status
                    WHERE
                        ProjectID = $projectID
                    ;";

                // FullCheckScheduled treats any value other than "0" as scheduled, so "0" is the
                // only value written here that clears the flag.
                List<DataParameter> parameter = new List<DataParameter>
                {
                    new DataParameter { Key = "$projectID", Value = projectData.ProjectID },
                    new DataParameter { Key = "$status", Value = status ? "1" : "0" },
                };
                // The number of changed rows is not checked, so an unknown ProjectID goes
                // unnoticed here.
                dataAccessor.Execute(new List<DataRequest> { new DataRequest(query, parameter) });
            }
            catch
            {
                throw;
            }
        }
    }
}
