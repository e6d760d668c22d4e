/*
 * Exchanges a saved login token for a new one from the web service, and returns an empty string
 * when the user is not logged in, the stored token is not a GUID, or the reply holds no usable
 * token. Authenticate and AuthenticateAsync build the same four parameters from the settings, the
 * user's token and the caller's command. They send them as a RequestAutoLogin call through the
 * external accessor and pass the raw reply to ProcessUserData. That method turns the reply into a
 * DataSet with the injected converter and takes the first cell of the first table.
 */
using System.Data;
using GalmeFen.Models;
using LorraLix.DataProcessing;
using LorraLix.ExternalAccess;
using LorraLix.Models;

namespace GalmeFen.Authentication;
internal class AuthenticateAutoLogin : IAuthenticateAutoLogin
{
    private IExternalAccessor externalAccessor;
    private IStringToDataSet stringToDataSet;

    public AuthenticateAutoLogin(IExternalAccessor _externalAccessor, IStringToDataSet _stringToDataSet)
    {
        externalAccessor = _externalAccessor;
        stringToDataSet = _stringToDataSet;
    }

    public string Authenticate(UserModel userData, String command, Settings settings)
    {
        try
        {
            Dictionary<string, string> _webServiceParameters;
            string _externalTransport;

            // Guid.TryParse also rejects null or empty tokens, so no request is sent for them.
            if (!userData.LoggedIn || !Guid.TryParse(userData.LoginToken, out _))
                return string.Empty;

            _webServiceParameters = new()
            {
                { "versionToken", settings.VersionToken},
                { "deviceID", settings.DeviceToken},
                { "loginToken", userData.LoginToken},
                { "command", command}
            };
            _externalTransport = externalAccessor.MakeRequest
            (
                "RequestAutoLogin",
                _webServiceParameters,
                settings.WebserviceConnection
            );
            return ProcessUserData(_externalTransport);
        }
        catch 
        { 
            throw;
        }
    }

    public async Task<String> AuthenticateAsync(UserModel userData, String command, Settings settings)
    {

        try
        {
            Dictionary<string, string> _webServiceParameters;
            string _externalTransport;

            if (!userData.LoggedIn || !Guid.TryParse(userData.LoginToken, out _))
                return string.Empty;

            _webServiceParameters = new()
            {
                { "versionToken", settings.VersionToken},
                { "deviceID", settings.DeviceToken},
                { "loginToken", userData.LoginToken},
                { "command", command}
            };
            _externalTransport = await externalAccessor.MakeRequestAsync
            (
                "RequestAutoLogin",
                _webServiceParameters,
                settings.WebserviceConnection
            );
            return ProcessUserData(_externalTransport);
        }
        catch 
        { 
            throw; 
        }
    }

    private string ProcessUserData(string externalData) 
    {
        try 
        {
            DataSet _returnData = stringToDataSet.Convert(externalData);
            // An empty reply gives an empty string rather than an exception, and the token must
            // sit in the first column of the first row.
            if (_returnData.Tables.Count == 0 || _returnData.Tables[0].Rows.Count == 0)
                return string.Empty;
            // The token is upper-cased before it is checked, so a lowercase GUID in the reply
            // comes back in upper case; Guid.TryParse accepts either case.
            var loginToken = _returnData.Tables[0].Rows[0][0].ToString()?.ToUpper();
            if (loginToken == null || !Guid.TryParse(loginToken, out _))
                return String.Empty;
            return loginToken;
        }
        catch 
        { 
            throw; 
        }
    }
}
