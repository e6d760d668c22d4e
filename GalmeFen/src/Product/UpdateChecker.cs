/*
 * Asks the status web service whether the running version should update, sending the version and
 * device tokens from the settings. The reply is wrapped in an UpdateCheckResult, and exceptions
 * are rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalmeFen.Product.Models;
using LorraLix.ExternalAccess;
using LorraLix.Models;

namespace GalmeFen.Product
{
    internal class UpdateChecker : IUpdateChecker
    {
        #region Constructor

        public UpdateChecker(IExternalAccessor _externalAccessor)
        {
            externalAccessor = _externalAccessor;
        }

        #endregion

        #region Variables

        private readonly IExternalAccessor externalAccessor;

        #endregion

        #region Functions

        public async Task<UpdateCheckResult> CheckForUpdateAsync(Settings settings)
        {
            Dictionary<string, string> parameters = new()
            {
                { "currentVersion", settings.VersionToken },
                { "deviceToken", settings.DeviceToken }
            };

            try
            {
                var result = await externalAccessor.MakeRequestAsync("CheckVersionWithDevice", parameters, settings.StatusWebserviceConnection);

                // Any reply other than the exact string FAIL counts as update required, and the
                // raw reply becomes the target token. So an empty or null reply also counts as
                // required, with that value as the token.
                return new UpdateCheckResult(result != "FAIL", result);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
