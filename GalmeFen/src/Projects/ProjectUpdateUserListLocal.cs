/*
 * Saves a project's share list into zp_Projects_Users, keyed by project user token and email. For
 * each user it builds one set of parameters and queues an insert-if-missing followed by an update.
 * The sync or async method then passes the whole list to the data accessor in a single Execute
 * call. Blocked users get only the update, so blocking changes an existing share but never creates
 * one.
 */
using GalmeFen.Helper;
using GalmeFen.Models;
using LorraLix.DataAccess;

namespace GalmeFen.Projects
{
    internal class ProjectUpdateUserListLocal : IProjectUpdateUserListLocal
    {
        private IDataAccessor _dataAccessor;

        public ProjectUpdateUserListLocal(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        public void UpdateUsers(string projectUserToken, List<ProjectUserModel> projectUserModels)
        {
            try
            {
                _dataAccessor.Execute(GetProjectUserRequests(projectUserToken, projectUserModels));
            }
            catch
            {
                throw;
            }
        }

        public async Task UpdateUsersAsync(string projectUserToken, List<ProjectUserModel> projectUserModels)
        {
            try
            {
                await _dataAccessor.ExecuteAsync(GetProjectUserRequests(projectUserToken, projectUserModels));
            }
            catch
            {
                throw;
            }
        }

        private List<DataRequest> GetProjectUserRequests(string projectUserToken, List<ProjectUserModel> projectUserModels)
        {
            try
            {
                // An empty user list yields an empty request list, which is still handed to the
                // accessor.
                List<DataRequest> requests = [];
                // Inserts a row only when the token names a project that has no row for this email
                // yet, so repeating the call with the same user adds no duplicate. Emails are
                // compared exactly as given.
                var sqlCreate = @"
                    INSERT INTO zp_Projects_Users(ProjectID, Email, ShareType, ShareDate)
                    SELECT
                        projects.ProjectID,
                        $email,
                        $shareType,
                        $shareDate
                    FROM
                        zp_Projects AS projects
                    WHERE
                        projects.ProjectUserToken = $projectUserToken
                        AND NOT EXISTS
                            (
                                SELECT
                                    1
                                FROM
                                    zp_Projects_Users AS users
                                WHERE
                                    users.ProjectID = projects.ProjectID
                                    AND users.Email = $email
                            )
                    ;";

                // ShareType is always overwritten. ShareDate moves to the new time only while
                // ExternalToken is NULL, so rows that already carry an external token keep their
                // earlier share date.
                var sqlUpdate = @"
                    UPDATE
                        zp_Projects_Users
                    SET
                        ShareType = $shareType,
                        ShareDate = 
                            CASE
                                WHEN ExternalToken IS NULL THEN
                                    $shareDate
                                ELSE
                                    ShareDate
                                END
                    WHERE
                        Email = $email
                        AND ProjectID IN
                            (
                                SELECT
                                    ProjectID
                                FROM
                                    zp_Projects
                                WHERE
                                    ProjectUserToken = $projectUserToken
                            )
                    ;";

                foreach (var projectUser in projectUserModels)
                {
                    // Both statements use this one list. ShareType is sent as its integer value in
                    // text, and the share date is taken per user when the list is built, as UTC
                    // text in year-month-day hours:minutes:seconds.milliseconds form.
                    List<DataParameter> parameters =
                    [
                        new DataParameter
                        {
                            Key = "$projectUserToken",
                            Value = projectUserToken.ToUpper()
                        },
                        new DataParameter
                        {
                            Key = "$email",
                            Value = projectUser.Email
                        },
                        new DataParameter
                        {
                            Key = "$shareType",
                            Value = ((int)projectUser.ShareType).ToString()
                        },
                        new DataParameter
                        {
                            Key = "$shareDate",
                            Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")
                        }
                    ];

                    // For example, a new user with a type other than Blocked gets an insert, then
                    // an update with the same values. A blocked user with an existing row gets
                    // only the update, which sets ShareType to Blocked. A blocked user with no row
                    // ends up with none.
                    if(projectUser.ShareType != ShareTypes.Blocked)
                    {
                        requests.Add(new(sqlCreate, parameters));
                    }
                    // The update is queued after the insert, so it also refreshes rows that
                    // existed before this call.
                    requests.Add(new(sqlUpdate, parameters));
                }

                return requests;
            }
            catch
            {
                throw;
            }
        }
    }
}
