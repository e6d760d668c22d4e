/*
 * Reads a project's transfer history from the local database. It returns every usage record of
 * every user on the project with the given token, newest TransferDate first, as
 * ProjectUserUsageModel objects. Database exceptions are rethrown unchanged.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using LorraLix.DataAccess;
using GalmeFen.Models;
using System.Linq;

namespace GalmeFen.Projects;

internal class ProjectUserUsageRetrieveLocal : IProjectUserUsageRetrieveLocal
{
    #region Constructor

    public ProjectUserUsageRetrieveLocal(IDataAccessor _dataAccessor)
    {
        dataAccessor = _dataAccessor;
    }

    #endregion

    #region Variables

    private readonly IDataAccessor dataAccessor;

    #endregion

    #region Functions

    public async Task<List<ProjectUserUsageModel>> RetrieveAsync(ProjectModel project)
    {
        try
        {
            // The inner joins mean that a user with no usage records, or a usage row without a
            // matching user, produces no output row.
            var query = $@"
                    SELECT
                        users.Name,
                        users.Email,
                        users.DeviceName,
                        usage.TransferType,
                        usage.TransferStatus,
                        usage.TransferDate
                    FROM
                        zp_Projects AS project
                        INNER JOIN zp_Projects_Users AS users
                            ON users.ProjectID = project.ProjectID
                        INNER JOIN zp_Projects_Users_Usage AS usage
                            ON usage.ProjectUserID = users.ProjectUserID
                    WHERE
                        project.ProjectUserToken = $projectUserToken
                    ORDER BY
                        usage.TransferDate DESC
                    ;";

            var parameters = new List<DataParameter>(1)
            {
                new DataParameter()
                {
                    Key = "$projectUserToken",
                    Value = project.ProjectUserToken
                }
            };

            var dataSet = await dataAccessor.RetrieveAsync(new DataRequest(query, parameters), "");

            // A missing data set or one without tables yields an empty list rather than null, so
            // callers can iterate the result directly.
            if (dataSet == null || dataSet.Tables.Count == 0)
            {
                return [];
            }

            var projectUserList = new List<ProjectUserUsageModel>();

            // Rows keep the query's descending TransferDate order. A row is skipped when any of
            // its six column values turns into null text, and the checks run in constructor
            // argument order.
            foreach (var projectRow in dataSet.Tables[0].Rows.Cast<System.Data.DataRow>())
            {
                var name = projectRow["Name"].ToString();

                if (name == null)
                {
                    continue;
                }

                var email = projectRow["Email"].ToString();

                if (email == null)
                {
                    continue;
                }

                var deviceName = projectRow["DeviceName"].ToString();

                if (deviceName == null)
                {
                    continue;
                }

                var transferType = projectRow["TransferType"].ToString();

                if (transferType == null)
                {
                    continue;
                }

                var transferStatus = projectRow["TransferStatus"].ToString();

                if (transferStatus == null)
                {
                    continue;
                }

                var transferDate = projectRow["TransferDate"].ToString();

                if (transferDate == null)
                {
                    continue;
                }

                // Target-typed new builds a ProjectUserUsageModel, with arguments in that
                // constructor's order: name, email, device, type, status, date.
                projectUserList.Add(new(name, email, deviceName, transferType, transferStatus, transferDate));
            }

            return projectUserList;
        }
        catch (Exception)
        {
            throw;
        }
    }

    #endregion
}
