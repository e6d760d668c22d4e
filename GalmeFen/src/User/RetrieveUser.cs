using System.Data;
using GalmeFen.Models;
using LorraLix.DataAccess;

namespace GalmeFen.User;

/// <summary>
/// Class that handles the retrieval of the user data.
/// </summary>
internal class RetrieveUser : IRetrieveUser
{
    private IDataAccessor _dataAccessor { get; set; }

    /// <summary>
    /// Shared fail model returned whenever the stored login cannot be read; it has LoggedIn false
    /// and zero storage.
    /// </summary>
    private readonly UserModel FailModel;

    /// <summary>
    /// Constructor defining the properties that the class will use. The _dataAccessor parameter will be
    /// supplied by dependency injection.
    /// </summary>
    /// <param name="_dataAccessor">The dependency injected <see cref="IDataAccessor"/> object.</param>
    public RetrieveUser(IDataAccessor _dataAccessor)
    {
        this._dataAccessor = _dataAccessor;

        // If any data access issue, return a model with false login and all 0 storage.
        FailModel = new UserModel(string.Empty, string.Empty, false, false, false, 0, 0, false, []);
    }

    /// <summary>
    /// Retrieves the current user login from the local database.
    /// </summary>
    /// <returns>Returns login data.</returns>
    public UserModel RetrieveUserData()
    {
        try
        {
            DataSet loginData = _dataAccessor.Retrieve(GenerateUserDataRequest(), string.Empty);
            // Owned projects are read separately from the login, so they reflect the zp_Projects
            // Owner flags set at login.
            DataSet ownedProjectData = _dataAccessor.Retrieve(GenerateOwnedProjectRequest(), string.Empty);

            return ProcessUserData(loginData, ownedProjectData);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Asynchronously retrieves the current user login from the local database.
    /// </summary>
    /// <returns>Returns a task containing login data.</returns>
    public async Task<UserModel> RetrieveUserDataAsync()
    {
        try
        {
            DataSet loginData = await _dataAccessor.RetrieveAsync(GenerateUserDataRequest(), string.Empty);
            DataSet ownedProjectData = await _dataAccessor.RetrieveAsync(GenerateOwnedProjectRequest(), string.Empty);

            return ProcessUserData(loginData, ownedProjectData);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Generates the database request that will be used to retrieve user data.
    /// </summary>
    /// <returns>Returns the generated database request.</returns>
    private DataRequest GenerateUserDataRequest()
    {
        try
        {
            string sql;

            sql = @"
                    SELECT
                        logins.LoginToken,
                        logins.DisplayName,
                        logins.Subscription,
                        logins.Status,
                        logins.Owner,
                        logins.Storage,
                        logins.StorageUsed,
                        logins.FirstUploadComplete
                    FROM
                        zp_Settings AS settings
                        INNER JOIN zp_Logins AS logins
                            ON logins.LoginID = settings.SettingValue
                    WHERE
                        settings.SettingName = 'LOGGEDIN'
                    ;";

            return new DataRequest(sql);
        }
        catch
        {
            throw;
        }
    }

    private DataRequest GenerateOwnedProjectRequest()
    {
        try
        {
            string sql;

            sql = @"
                    SELECT
                        ProjectUserToken
                    FROM
                        zp_Projects
                    WHERE
                        Owner = 1
                    ;";

            return new DataRequest(sql);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Process the retrieved data into a model for return.
    /// </summary>
    /// <param name="data">The data retrieved from the local database.</param>
    /// <param name="ownedProjectData">The owned project tokens retrieved from the local database.</param>
    /// <returns>Returns the data in model format.</returns>
    private UserModel ProcessUserData(DataSet data, DataSet ownedProjectData)
    {
        try
        {
            // No LOGGEDIN row, or a LOGGEDIN value matching no login (such as -1 after sign-out),
            // gives no rows and the fail model.
            if (data == null || data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0)
            {
                return FailModel;
            }

            // Access the data within the table.
            string? loginToken = data.Tables[0].Rows[0]["LoginToken"].ToString();

            if (loginToken == null)
            {
                return FailModel;
            }

            string? displayName = data.Tables[0].Rows[0]["DisplayName"].ToString();

            if (displayName == null)
            {
                return FailModel;
            }


            bool subscription = data.Tables[0].Rows[0]["Subscription"].ToString() == "Active";
            // LoggedIn comes from the stored Status, so a row marked Deleted reads back as not
            // logged in even if still joined.
            bool loggedIn = data.Tables[0].Rows[0]["Status"].ToString() == "Active";

            // Storage values were written with ToString and are parsed back here; a value that
            // fails to parse yields the fail model rather than zero.
            if (!double.TryParse(data.Tables[0].Rows[0]["Storage"].ToString(), out double storage))
            {
                return FailModel;
            }

            if (!double.TryParse(data.Tables[0].Rows[0]["StorageUsed"].ToString(), out double storageUsed))
            {
                return FailModel;
            }

            // Flags were stored as "1" or "0"; any other value reads as false.
            bool firstUploadComplete = data.Tables[0].Rows[0]["FirstUploadComplete"].ToString() == "1";
            bool owner = data.Tables[0].Rows[0]["Owner"].ToString() == "1";
            List<string> ownedProjectTokens = [];

            // A missing owned-project table gives an empty list rather than failing the whole
            // read.
            if (ownedProjectData != null && ownedProjectData.Tables.Count > 0)
            {
                foreach (DataRow row in ownedProjectData.Tables[0].Rows)
                {
                    string? ownedProjectToken = row["ProjectUserToken"].ToString();

                    if (ownedProjectToken != null)
                    {
                        ownedProjectTokens.Add(ownedProjectToken);
                    }
                }
            }

            return new UserModel(
                _loginToken: loginToken, 
                _displayName: displayName, 
                _loggedIn: loggedIn, 
                _subscription: subscription, 
                _owner: owner, 
                _storage: storage, 
                _storageUsed: storageUsed, 
                _firstUploadComplete: firstUploadComplete,
                _ownedProjects: ownedProjectTokens);
        }
        catch
        {
            throw;
        }
    }
}
