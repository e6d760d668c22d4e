/*
 * Looks up the users of one project by its ProjectUserToken and turns the rows into
 * ProjectUserModel objects. Both public methods build the same parameterised query in
 * GetProjectUserRequest, pass it to the injected data accessor, and hand the returned DataSet to
 * ProcessProjectUsers. The two differ only in whether the accessor call is awaited, and the class
 * keeps no state beyond the accessor.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using LorraLix.DataAccess;
using GalmeFen.Helper;
using GalmeFen.Models;
using System.Linq;
using System.Data;

namespace GalmeFen.Projects;

/// <summary>
/// Reads the members of one project from the local database, sorted by name.
/// </summary>
internal class ProjectUserListRetrieveLocal : IProjectUserListRetrieveLocal
{
    #region Constructor

    /// <summary>
    /// The accessor is the only dependency and is used by both Retrieve and RetrieveAsync for every
    /// query.
    /// </summary>
    public ProjectUserListRetrieveLocal(IDataAccessor _dataAccessor)
    {
        dataAccessor = _dataAccessor;
    }

    #endregion

    #region Variables

    private readonly IDataAccessor dataAccessor;

    #endregion

    #region Functions

    /// <summary>
    /// Synchronous and async versions share the request builder and row processing, so both return
    /// the same list.
    /// </summary>
    public List<ProjectUserModel> Retrieve(ProjectModel project)
    {
        try
        {
            var dataSet = dataAccessor.Retrieve(GetProjectUserRequest(project), "");

            return ProcessProjectUsers(dataSet);
        }
        catch (Exception)
        {
            // A bare throw rethrows the original exception with its stack trace, so callers see
            // accessor or parsing failures unchanged.
            throw;
        }
    }

    public async Task<List<ProjectUserModel>> RetrieveAsync(ProjectModel project)
    {
        try
        {
            // Only the accessor call is awaited; row processing then runs synchronously on the
            // result.
            var dataSet = await dataAccessor.RetrieveAsync(GetProjectUserRequest(project), "");

            return ProcessProjectUsers(dataSet);
        }
        catch (Exception)
        {
            throw;
        }
    }

    private DataRequest GetProjectUserRequest(ProjectModel project)
    {
        try
        {
            // The inner join keeps only user rows whose ProjectID matches a project carrying the
            // given token, so an unknown token yields no rows and an empty list.
            var query = $@"                               
                    SELECT
                        users.ExternalToken,
                        users.Name,
                        users.email,
                        users.DeviceName,
                        users.ShareType,
                        users.ShareDate
                    FROM
                        zp_Projects AS project
                        INNER JOIN zp_Projects_Users AS users
                            ON users.ProjectID = project.ProjectID
                    WHERE
                        project.ProjectUserToken = $projectUserToken
                    ORDER BY
                        users.Name
                    ;";

            // The key must match the $projectUserToken placeholder in the query text exactly, or
            // the token value is never bound.
            var parameters = new List<DataParameter>(1)
            {
                new DataParameter()
                {
                    Key = "$projectUserToken",
                    Value = project.ProjectUserToken
                }
            };

            return new DataRequest(query, parameters);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Returns an empty list when there are no rows. A missing name falls back to the email, a
    /// missing device to "Pending" and a missing share date to "Unknown".
    /// </summary>
    private List<ProjectUserModel> ProcessProjectUsers(DataSet projectUserData)
    {
        try
        {
            var projectUserList = new List<ProjectUserModel>();

            // A null DataSet, one with no tables, or an empty first table all return the same
            // empty list instead of failing.
            if (projectUserData == null || projectUserData.Tables.Count == 0 || projectUserData.Tables[0].Rows.Count == 0)
            {
                return projectUserList;
            }

            // Only the first table is read, and rows are added in the query's ORDER BY users.Name
            // order, which the list then keeps.
            foreach (var projectRow in projectUserData.Tables[0].Rows.Cast<DataRow>())
            {
                var externalToken = projectRow["ExternalToken"].ToString();

                if (externalToken == null)
                {
                    continue;
                }

                var email = projectRow["Email"].ToString();

                if (email == null)
                {
                    continue;
                }

                var name = projectRow["Name"].ToString();

                if (string.IsNullOrEmpty(name))
                {
                    name = email;
                }

                var deviceName = projectRow["DeviceName"].ToString();

                if (string.IsNullOrEmpty(deviceName))
                {
                    deviceName = "Pending";
                }

                var shareTypeString = projectRow["ShareType"].ToString();

                // Unlike name, device and date, an empty ShareType has no fallback, so the row is
                // dropped from the list instead.
                if (string.IsNullOrEmpty(shareTypeString))
                {
                    continue;
                }

                // int.Parse throws on a non-numeric ShareType, which aborts the whole
                // list rather than skipping the row.
                ShareTypes shareType = (ShareTypes)int.Parse(shareTypeString);

                var shareDate = projectRow["ShareDate"].ToString();

                if (string.IsNullOrEmpty(shareDate))
                {
                    shareDate = "Unknown";
                }

                // Sorting used the stored Name, so a row shown under its email fallback keeps the
                // position its empty stored name gave it.
                projectUserList.Add(new(externalToken, name, email, deviceName, shareType, shareDate));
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
