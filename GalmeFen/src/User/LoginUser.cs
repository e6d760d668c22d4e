using GalmeFen.Authentication;
using GalmeFen.Models;
using LorraLix.DataAccess;
using LorraLix.Models;

namespace GalmeFen.User;

/// <summary>
/// Class that handles the logging in of a user.
/// </summary>
internal class LoginUser : ILoginUser
{
    private IAuthenticateUser _authenticateUser { get; set; }

    private IDataAccessor _dataAccessor { get; set; }

    /// <summary>
    /// Constructor defining the properties that the class will use. The _authenticateUser and _dataAccessor
    /// parameters will be supplied by dependency injection.
    /// </summary>
    /// <param name="_authenticateUser">The dependency injected <see cref="IAuthenticateUser"/> object.</param>
    /// <param name="_dataAccessor">The dependency injected <see cref="IDataAccessor"/> object.</param>
    public LoginUser(IAuthenticateUser _authenticateUser, IDataAccessor _dataAccessor)
    {
        this._authenticateUser = _authenticateUser;
        this._dataAccessor = _dataAccessor;
    }

    /// <summary>
    /// Logs in a user on the local database.
    /// </summary>
    /// <returns>True if login was successful and false if not.</returns>
    public bool LogIn(string email, string password, Settings settings)
    {
        try
        {
            // Authenticate runs before any local write, so a failed or refused sign-in leaves the
            // local tables exactly as they were.
            UserModel userData = _authenticateUser.Authenticate(email, password, settings);

            // A user the service did not mark as logged in is reported as a failed login and
            // nothing is written locally.
            if (!userData.LoggedIn)
            {
                return false;
            }

            // The requests run as one batch in the order built, so the login row exists before the
            // LOGGEDIN setting looks up its LoginID.
            _dataAccessor.Execute(GenerateRequestsForLogin(userData), string.Empty);

            return true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Asynchronously login a user on the local database.
    /// </summary>
    /// <returns>A task containing True if login was successful and false if not.</returns>
    public async Task<bool> LogInAsync(string email, string password, Settings settings)
    {
        try
        {
            UserModel userData = _authenticateUser.Authenticate(email, password, settings);

            if (!userData.LoggedIn)
            {
                return false;
            }

            // Same batch as the synchronous path; keep both methods building requests through
            // GenerateRequestsForLogin so they cannot drift apart.
            await _dataAccessor.ExecuteAsync(GenerateRequestsForLogin(userData), string.Empty);

            return true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Generates the database requests that will be used to log in user.
    /// </summary>
    /// <param name="userData">The authenticated users account info.</param>
    /// <returns>Returns a list of the generated database requests.</returns>
    private List<DataRequest> GenerateRequestsForLogin(UserModel userData)
    {
        // Request order matters: insert-if-missing, then update, then point LOGGEDIN at the row,
        // then reset and reapply project ownership.
        try
        {
            List<DataRequest> requests = [];
            string sql;
            List<DataParameter> parameters;

            // Adds a login if one does not exist.
            sql = @"
                    INSERT INTO zp_Logins (LoginToken, DisplayName, Subscription, Status, Owner, Storage, StorageUsed, FirstUploadComplete, ModifyDate, UserModified) 
                    SELECT
                        $loginToken,
                        $displayName,
                        $subscription,
                        'Active',
                        $owner,
                        $storage,
                        $storageUsed,
                        $firstUploadComplete,
                        $modifyDate,
                        1
                    WHERE
                        NOT EXISTS
                            (
                                SELECT
                                    1
                                FROM
                                    zp_Logins AS existingLogins
                                WHERE
                                    existingLogins.LoginToken = $loginToken
                            )
                    ;";

            // This one parameter list is shared by the insert and the update, so every key either
            // statement uses must be present here.
            parameters =
            [
                new DataParameter
                {
                    // LoginToken is the match key for the insert guard, the update and the
                    // LOGGEDIN lookup; the same token always lands on the same row.
                    Key = "$loginToken",
                    Value = userData.LoginToken,
                },
                new DataParameter
                {
                    Key = "$displayName",
                    Value = userData.DisplayName,
                },
                new DataParameter
                {
                    Key = "$subscription",
                    Value = userData.Subscription ? "Active" : "Inactive",
                },
                new DataParameter
                {
                    Key = "$owner",
                    Value = userData.Owner ? "1" : "0",
                },
                new DataParameter
                {
                    Key = "$storage",
                    Value = userData.Storage.ToString(),
                },
                new DataParameter
                {
                    Key = "$storageUsed",
                    Value = userData.StorageUsed.ToString(),
                },
                new DataParameter
                {
                    Key = "$firstUploadComplete",
                    Value = userData.FirstUploadComplete ? "1" : "0",
                },
                new DataParameter
                {
                    Key = "$modifyDate",
                    Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                },
            ];

            // On a first login the insert creates the row and the following update rewrites it
            // with the same values, which does no harm.
            requests.Add(new DataRequest(sql, parameters));

            // Updates the login if it does exist.
            sql = @"
                    UPDATE
                        zp_Logins
                    SET
                        Status = 'Active',
                        Subscription = $subscription,
                        Owner = $owner,
                        Storage = $storage,
                        StorageUsed = $storageUsed,
                        FirstUploadComplete = $firstUploadComplete,
                        ModifyDate = $modifyDate,
                        UserModified = 1
                    WHERE
                        LoginToken = $loginToken
                    ;";

            // DisplayName is set only on insert, so a later change of display name on the service
            // is not copied into an existing row.
            requests.Add(new DataRequest(sql, parameters));

            // Saves the ID of the user into Settings
            sql = @"
                    UPDATE
                        zp_Settings
                    SET
                        SettingValue = 
                            (
                                SELECT
                                    LoginID
                                FROM
                                    zp_Logins
                                WHERE
                                    LoginToken = $loginToken
                            )
                    WHERE
                        SettingName = 'LOGGEDIN'
                    ;";

            // The settings update needs only the token; an extra unused parameter is avoided by
            // building a fresh list.
            parameters =
            [
                new DataParameter
                {
                    Key = "$loginToken",
                    Value = userData.LoginToken,
                },
            ];

            // If no zp_Settings row named LOGGEDIN exists, this updates nothing and the user will
            // not read back as logged in.
            requests.Add(new DataRequest(sql, parameters));


            // Clears our ownership of all projects.
            sql = @"
                    UPDATE
                        zp_Projects
                    SET
                        Owner = 0
                    ;";

            // Ownership is cleared for every project first so projects no longer owned by this
            // user lose the flag.
            requests.Add(new DataRequest(sql));

            // Sets ownership for all owned projects determined from the galmefen api.
            sql = @"
                    UPDATE
                        zp_Projects
                    SET
                        Owner = 1
                    WHERE
                        ProjectUserToken = $projectUserToken COLLATE NOCASE
                    ;";

            // An empty OwnedProjects list leaves every project with Owner = 0.
            foreach (string ownedProject in userData.OwnedProjects)
            {
                parameters =
                [
                    new DataParameter
                    {
                        // Tokens are compared with COLLATE NOCASE, so a token differing only in
                        // letter case from the stored one still matches.
                        Key = "$projectUserToken",
                        Value = ownedProject,
                    },
                ];

                // One request per owned project, reusing the same SQL text with a new parameter
                // list each time.
                requests.Add(new DataRequest(sql, parameters));
            }

            return requests;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Logs out the current user on the local database.
    /// </summary>
    /// <returns>Returns true if logout was successful and false if not.</returns>
    public bool LogOut()
    {
        // Exceptions from the data accessor propagate, so in practice this returns true or throws
        // rather than returning false.
        try
        {
            // Changes the status of the login to deleted and clears the settings table.
            _dataAccessor.Execute(GenerateRequestsForLogout(), string.Empty);

            return true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Asynchronously logs out the current user on the local database.
    /// </summary>
    /// <returns>A task containing true if logout was successful and false if not.</returns>
    public async Task<bool> LogOutAsync()
    {
        try
        {
            // Changes the status of the login to deleted and clears the settings table.
            await _dataAccessor.ExecuteAsync(GenerateRequestsForLogout(), string.Empty);

            return true;
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Generates the database requests that will be used to log out a user.
    /// </summary>
    /// <returns>Returns a list of the generated database requests.</returns>
    private List<DataRequest> GenerateRequestsForLogout()
    {
        // The login row is marked Deleted before LOGGEDIN is reset, because its WHERE clause finds
        // the row through that setting.
        try
        {
            List<DataRequest> requests = [];
            string sql;
            List<DataParameter> parameters;

            // Changes the status of the authenticated user to deleted.
            sql = @"
                    UPDATE
                        zp_Logins
                    SET
                        Status = 'Deleted',
                        ModifyDate = $modifyDate,
                        UserModified = 1
                    WHERE
                        LoginID =
                            (
                                SELECT
                                    SettingValue
                                FROM
                                    zp_Settings
                                WHERE
                                    SettingName = 'LOGGEDIN'
                            )
                    ;";

            // ModifyDate uses UTC in the same format as the login path so string comparisons on it
            // stay consistent.
            parameters =
            [
                new DataParameter 
                { 
                    Key = "$modifyDate", 
                    Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff"), 
                },
            ];

            requests.Add(new DataRequest(sql, parameters));

            // Clears the user settings.
            sql = @"
                    UPDATE
                        zp_Settings
                    SET
                        SettingValue = -1
                    WHERE
                        SettingName = 'LOGGEDIN'
                    ;";

            // -1 matches no LoginID, so the join in RetrieveUser finds no row and it returns its
            // fail model.
            requests.Add(new DataRequest(sql));


            // Clears our ownership of all projects.
            sql = @"
                    UPDATE
                        zp_Projects
                    SET
                        Owner = 0
                    ;";

            // Project rows are kept; only ownership and the shared-user tables are cleared for the
            // next user.
            requests.Add(new DataRequest(sql));


            // Clears out the shared users.
            sql = @"
                    DELETE
                    FROM
                        zp_Projects_Users
                    ;";

            requests.Add(new DataRequest(sql));


            // Clears out the shared users usage.
            sql = @"
                    DELETE
                    FROM
                        zp_Projects_Users_Usage
                    ;";

            requests.Add(new DataRequest(sql));

            return requests;
        }
        catch
        {
            throw;
        }
    }
}
