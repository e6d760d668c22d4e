/*
 * Asks the main web service whether a project has enough storage for a transfer. A blocking method
 * and an awaitable one build the same six request parameters and pass the reply text to one shared
 * parser. The parser converts the reply to a data set and reads its first row into a StorageModel.
 * A missing table or row, a bad token or an unparsable size returns the failure model built in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalmeFen.Models;
using LorraLix.DataProcessing;
using LorraLix.ExternalAccess;
using LorraLix.Models;
using TSettings = LorraLix.Models.Settings;

namespace GalmeFen.Projects;

internal class ProjectVerifyStorageExternal : IProjectVerifyStorageExternal
{
    #region Constructor

    public ProjectVerifyStorageExternal(IExternalAccessor _externalAccessor, IStringToDataSet _stringToDataSet)
    {
        externalAccessor = _externalAccessor;
        stringToDataSet = _stringToDataSet;
        methodName = "StorageCheck";
        // Judging by the argument order at the end of ProcessStorageCheck, this failure result has
        // an empty token, a failed check, zero sizes and no owner flag. The same instance is
        // returned for every failed parse.
        _failModel = new StorageModel(Guid.Empty, false, 0, 0, false);
    }

    #endregion

    #region Variables

    private readonly IExternalAccessor externalAccessor;

    private readonly IStringToDataSet stringToDataSet;

    private readonly string methodName;

    private readonly StorageModel _failModel;

    #endregion

    #region Functions

    public StorageModel Required(string projectUserToken, long spaceRequired, string loginToken, long userCount, TSettings settings)
    {
        try
        {
            // The login token is upper-cased before sending, so a null loginToken throws here
            // before any request is made.
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                { "versionToken", settings.VersionToken },
                { "deviceToken", settings.DeviceToken },
                { "projectUserToken", projectUserToken },
                { "loginToken", loginToken.ToUpper() },
                { "storageRequired", spaceRequired.ToString() },
                { "userCount", userCount.ToString() }
            };

            var data = externalAccessor.MakeRequest(methodName, parameters, settings.WebserviceConnection);

            return ProcessStorageCheck(data, spaceRequired);
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Same parameters and parsing as Required, but awaits the web request instead of blocking on
    /// it.
    /// </summary>
    public async Task<StorageModel> RequiredAsync(string projectUserToken, long spaceRequired, string loginToken, long userCount, TSettings settings)
    {
        try
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                { "versionToken", settings.VersionToken },
                { "deviceToken", settings.DeviceToken },
                { "projectUserToken", projectUserToken },
                { "loginToken", loginToken.ToUpper() },
                { "storageRequired", spaceRequired.ToString() },
                { "userCount", userCount.ToString() }
            };

            var data = await externalAccessor.MakeRequestAsync(methodName, parameters, settings.WebserviceConnection);

            return ProcessStorageCheck(data, spaceRequired);
        }
        catch (Exception)
        {
            throw;
        }
    }

    private StorageModel ProcessStorageCheck(string externalData, long spaceRequired)
    {
        try
        {
            var storageCheckData = stringToDataSet.Convert(externalData);

            // A reply that converts to no tables, or to an empty first table, gives the failure
            // model.
            if (storageCheckData.Tables.Count == 0 || storageCheckData.Tables[0].Rows.Count == 0)
            {
                return _failModel;
            }

            // Only the first row is read; a StorageCheckToken that is not a GUID fails the whole
            // check.
            if (!Guid.TryParse(storageCheckData.Tables[0].Rows[0]["StorageCheckToken"].ToString(), out var storageCheckToken))
            {
                return _failModel;
            }

            // CheckPassed is true only for the text true in any casing under the current culture.
            // Null or any other text, including empty text, counts as false rather than failing.
            bool checkPassed = (storageCheckData.Tables[0].Rows[0]["CheckPassed"].ToString()?.Equals("true", StringComparison.CurrentCultureIgnoreCase) ?? false);

            // StorageRequired must parse as a long: 1048576 passes, but 1.5 or empty text returns
            // the failure model.
            if (!long.TryParse(storageCheckData.Tables[0].Rows[0]["StorageRequired"].ToString(), out var storageRequired))
            {
                return _failModel;
            }

            bool accountOwner = (storageCheckData.Tables[0].Rows[0]["AccountOwner"].ToString()?.Equals("true", StringComparison.CurrentCultureIgnoreCase) ?? false);

            // The model carries both sizes: the amount the caller asked for and the amount the
            // service reported.
            return new StorageModel(storageCheckToken, checkPassed, spaceRequired, storageRequired, accountOwner);
        }
        catch (Exception)
        {
            throw;
        }
    }

    #endregion
}
