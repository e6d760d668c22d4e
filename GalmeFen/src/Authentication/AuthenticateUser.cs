/*
 * Logs a user in through the external `LoginUser` request and maps the reply to a `UserModel`. The
 * email and password are encrypted with the device token as the key and sent with the version
 * token and device details. The reply string is converted to a `DataSet`. The first row of the
 * first table supplies the account fields, and an optional second table lists project tokens. Any
 * rejected or unparsable reply yields the shared error model, which has empty strings, false
 * flags, zero storage and no tokens.
 */
using System.Data;
using LorraLix.DataProcessing;
using LorraLix.Encryption;
using LorraLix.ExternalAccess;
using LorraLix.Models;

namespace GalmeFen.Authentication
{
    internal class AuthenticateUser : IAuthenticateUser
    {
        private IEncryption _encryption;
        private IExternalAccessor _externalAccessor;
        private IStringToDataSet _stringToDataSet;
        /// <summary>
        /// One instance is built in the constructor and returned for every failed login, so all
        /// failures share the same object.
        /// </summary>
        private readonly Models.UserModel _errorUserModel;

        public AuthenticateUser(IEncryption _encryption, IExternalAccessor _externalAccessor, IStringToDataSet _stringToDataSet)
        {
            this._encryption = _encryption;
            this._externalAccessor = _externalAccessor;
            this._stringToDataSet = _stringToDataSet;
            _errorUserModel = new Models.UserModel(String.Empty, String.Empty, false, false, false, 0, 0, false, []);
        }

        public Models.UserModel Authenticate(string email, string password, Settings settings)
        {
            try
            {
                // The key has to be set before the two `Encrypt` calls below, because they use
                // whatever key the shared encryption object currently holds.
                _encryption.SetEncryptionKey(settings.DeviceToken);
                var credentialPackage = new Dictionary<string, string>
                {
                    { "versionToken", settings.VersionToken},
                    { "deviceID", settings.DeviceToken},
                    { "deviceName", settings.DeviceDetails.DeviceName},
                    { "deviceModel", settings.DeviceDetails.DeviceModel},
                    { "deviceOS", settings.DeviceDetails.DeviceOS},
                    { "deviceType", settings.DeviceDetails.DeviceType},
                    { "eUserName", _encryption.Encrypt(email)},
                    { "ePassword", _encryption.Encrypt(password)}
                };

                // The raw reply is passed straight to `ProcessUserData`. Exceptions from the
                // request or the conversion propagate to the caller rather than becoming the error
                // model.
                var rawUserData = _externalAccessor.MakeRequest("LoginUser", credentialPackage, settings.WebserviceConnection);

                return ProcessUserData(rawUserData);
            }
            catch
            {
                throw;
            }

        }

        public async Task<Models.UserModel> AuthenticateAsync(string email, string password, Settings settings)
        {
            try
            {
                _encryption.SetEncryptionKey(settings.DeviceToken);
                var credentialPackage = new Dictionary<string, string>
                {
                    { "versionToken", settings.VersionToken},
                    { "deviceID", settings.DeviceToken},
                    { "deviceName", settings.DeviceDetails.DeviceName},
                    { "deviceModel", settings.DeviceDetails.DeviceModel},
                    { "deviceOS", settings.DeviceDetails.DeviceOS},
                    { "deviceType", settings.DeviceDetails.DeviceType},
                    { "eUserName", _encryption.Encrypt(email)},
                    { "ePassword", _encryption.Encrypt(password)}
                };

                var rawUserData = await _externalAccessor.MakeRequestAsync("LoginUser", credentialPackage, settings.WebserviceConnection);

                return ProcessUserData(rawUserData);
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Validates the reply step by step and returns the error model at the first failure. The
        /// failure cases are: no table or no row, a first column of `INVALID`, a null token or
        /// display name, a storage figure that does not parse, and a null project token in the
        /// second table.
        /// </summary>
        private Models.UserModel ProcessUserData(string externalData)
        {
            try
            {
                DataSet loginResult = _stringToDataSet.Convert(externalData);

                if (loginResult.Tables.Count == 0 || loginResult.Tables[0].Rows.Count == 0)
                    return _errorUserModel;

                if (loginResult.Tables[0].Rows[0][0].ToString() == "INVALID")
                    return _errorUserModel;

                var loginToken = loginResult.Tables[0].Rows[0]["LoginToken"].ToString();
                
                if (loginToken == null)
                    return _errorUserModel;

                var displayName = loginResult.Tables[0].Rows[0]["DisplayName"].ToString();

                if (displayName == null)
                    return _errorUserModel;

                // Only the exact, case-sensitive text `Active` counts as an active subscription.
                var isActive = loginResult.Tables[0].Rows[0]["Subscription"].ToString() == "Active";

                // `Storage` and `StorageUsed` are parsed with the current culture's number format.
                // A value that fails to parse turns the whole login into the error model instead
                // of defaulting to zero.
                var totalStorage = double.TryParse(loginResult.Tables[0].Rows[0]["Storage"].ToString(), out double storage);
                if (!totalStorage)
                    return _errorUserModel;

                var totalUsed = double.TryParse(loginResult.Tables[0].Rows[0]["StorageUsed"].ToString(), out double used);
                if (!totalUsed)
                    return _errorUserModel;

                // Only lowercase `true` sets the flag (`True` gives false), and only `1` marks the
                // user as owner.
                var firstTransferComplete = loginResult.Tables[0].Rows[0]["FirstUploadComplete"].ToString() == "true";

                var isOwner = loginResult.Tables[0].Rows[0]["Owner"].ToString() == "1";

                List<string> serverTokens = [];

                // The second table is optional. When it is present, each row's `ProjectUserToken`
                // is collected in row order.
                if (loginResult.Tables.Count > 1)
                    foreach (DataRow row in loginResult.Tables[1].Rows)
                    {
                        var projectToken = row["ProjectUserToken"].ToString();

                        if (projectToken == null)
                            return _errorUserModel;

                        serverTokens.Add(projectToken);
                    }
                    
                // Passes true in the third position, where the error model passes false, which is
                // how a successful login is told apart.
                var userModel = new Models.UserModel(loginToken, displayName, true, isActive, isOwner, storage, used, firstTransferComplete, serverTokens);

                return userModel;
            }
            catch
            {
                throw;
            }

        }
    }
}
