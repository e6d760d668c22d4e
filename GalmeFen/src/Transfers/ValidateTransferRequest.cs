/*
 * Asks the web service whether a transfer may start and maps the reply onto a
 * ValidateTransferRequestResult. The request carries the project's token, the version and device
 * tokens from Settings, the transfer direction and the storage check values. Validate and
 * ValidateAsync build identical parameters and differ only in using the blocking or the awaitable
 * request. Both pass the raw reply to ProcessValidation, which converts it to a data set with the
 * injected converter and maps the ErrorCode of its first row. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.Json;
using GalmeFen.Helper;
using GalmeFen.Models;
using LorraLix.ExternalAccess;
using LorraLix.DataProcessing;
using LorraLix.Models;

namespace GalmeFen.Transfers
{
    /// <summary>
    /// Asks the web service whether a transfer may start and maps the reply onto a
    /// ValidateTransferRequestResult.
    /// </summary>
    internal class ValidateTransferRequest : IValidateTransferRequest
    {
        private IExternalAccessor externalAccessor;
        /// <summary>
        /// Turns the reply text into a data set; only the first row of its first table is read.
        /// </summary>
        private IStringToDataSet sds;

        public ValidateTransferRequest(IExternalAccessor _externalAccessor, IStringToDataSet _stringToDataSet)
        {

            externalAccessor = _externalAccessor;
            sds = _stringToDataSet;

        }

        /// <summary>
        /// userDeviceToken carries the projectUserToken argument, and both storage values are sent
        /// as their ToString text.
        /// </summary>
        public ValidateTransferRequestResult Validate(string projectUserToken, TransferTypes transferType, Settings settings, StorageModel storageModel)
        {
            var request = "ValidateTransferRequest";
            // The parameter names and the SYNCUP/SYNCDOWN values make up the service contract, and
            // the async version below must keep them identical.
            var parameters =
                new Dictionary<string, string>
                {
                    { "versionToken", settings.VersionToken },
                    { "userDeviceToken", projectUserToken },
                    { "deviceID", settings.DeviceToken },
                    { "transferType", transferType == TransferTypes.Upload ? "SYNCUP" : "SYNCDOWN" },
                    { "storageCheckToken", storageModel.StorageCheckToken.ToString() },
                    { "storageRequired", storageModel.StorageRequired.ToString() }
                };
                
            try
            {
                // Errors thrown by the request are rethrown rather than mapped to FailGeneric;
                // only the reply content decides between failure and pass.
                var result = externalAccessor.MakeRequest(request, parameters, settings.WebserviceConnection);
                return ProcessValidation(result);
            }
            catch
            {
                throw;
            }
        }
        
        public async Task<ValidateTransferRequestResult> ValidateAsync(string projectUserToken, TransferTypes transferType, Settings settings, StorageModel storageModel)
        {
            var request = "ValidateTransferRequest";
            var parameters =
                new Dictionary<string, string>
                {
                    { "versionToken", settings.VersionToken },
                    { "userDeviceToken", projectUserToken },
                    { "deviceID", settings.DeviceToken },
                    { "transferType", transferType == TransferTypes.Upload ? "SYNCUP" : "SYNCDOWN" },
                    { "storageCheckToken", storageModel.StorageCheckToken.ToString() },
                    { "storageRequired", storageModel.StorageRequired.ToString() }
                };

            try
            {
                // Awaits the reply, then applies the same mapping as Validate, so both paths give
                // the same result for the same reply text.
                var result = await externalAccessor.MakeRequestAsync(request, parameters, settings.WebserviceConnection);
                return ProcessValidation(result);
            }
            catch
            {
                throw;
            }
        }

        private ValidateTransferRequestResult ProcessValidation(string? externalData)
        {
            try
            {
                // The literal reply "FAIL", or an empty one, is a generic failure that never
                // reaches the parser.
                if (string.IsNullOrEmpty(externalData) || (externalData == "FAIL"))
                {
                    return ValidateTransferRequestResult.FailGeneric;
                }
                // A reply that is neither empty nor "FAIL" but yields no table or no row also
                // counts as a generic failure.
                var dataResult = sds.Convert(externalData);
                if ((dataResult.Tables.Count == 0) || (dataResult.Tables[0].Rows.Count == 0))
                {
                    return ValidateTransferRequestResult.FailGeneric;
                }
                // The code is read from the first row only, so further rows are ignored. Example:
                // "ERROR_RELEASE" maps to FailReleaseInProgress. A reply without an ErrorCode
                // column throws from the row indexer, and that exception propagates.
                var errorCode = dataResult.Tables[0].Rows[0]["ErrorCode"].ToString();
                if (errorCode == null)
                {
                    return ValidateTransferRequestResult.FailGeneric;
                }

                // Any code not listed, including an empty ErrorCode, counts as a pass, so a new
                // server-side error code lets the transfer go ahead until it is added here.
                return errorCode switch
                {
                    "ERROR_FILESIZE" => ValidateTransferRequestResult.FailStorage,
                    "ERROR_SYNCUP_DENIED" => ValidateTransferRequestResult.FailUploadBlocked,
                    "ERROR_SYNCDOWN_DENIED" => ValidateTransferRequestResult.FailDownloadBlocked,
                    "ERROR_RELEASE" => ValidateTransferRequestResult.FailReleaseInProgress,
                    "ERROR_DOWNREQUIRED" => ValidateTransferRequestResult.FailDownloadRequired,
                    "ERROR_TEAMLEADER" => ValidateTransferRequestResult.FailTeamLeader,
                    "ERROR_PROJECT_UNAVAILABLE" => ValidateTransferRequestResult.FailProjectNotExists,
                    _ => ValidateTransferRequestResult.Pass
                };
            }
            catch
            {
                // Conversion and lookup errors are rethrown unchanged and are never turned into a
                // result value.
                throw;
            }
        }

    }

}
