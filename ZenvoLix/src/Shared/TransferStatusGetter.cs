/*
 * Asks the remote service for a transfer's status with a GetTransferStatus request and returns the
 * service's response string unchanged, without parsing it.
 */
using ZenvoLix.Transfer.Models;
using LorraLix.ExternalAccess;

namespace ZenvoLix.Transfer.Shared {
    internal class TransferStatusGetter : ITransferStatusGetter {
        private readonly IExternalAccessor externalAccess;
        public TransferStatusGetter(IExternalAccessor _externalAccess) {
            externalAccess = _externalAccess;
        }

        /// <summary>
        /// Returns the sync status (as a json string) for the provided sync.
        /// </summary>
        /// <param name="transferData"></param>
        /// <returns></returns>
        public string GetStatus(TransferDataModel transferData) {
            try {
                // These are the same four identifying tokens as in the RestartSyncStart request,
                // so both calls address the same transfer.
                Dictionary<string, string> parameters = new() { { "versionToken", transferData.Settings.VersionToken }
                                                               , { "userDeviceToken", transferData.ProjectUserToken }
                                                               , { "deviceID", transferData.Settings.DeviceToken }
                                                               , { "transferToken", transferData.TransferToken }
                };
                // Whatever MakeRequest returns is passed straight back, and any exception it
                // throws propagates to the caller.
                return externalAccess.MakeRequest("GetTransferStatus"
                                                  , parameters
                                                  , transferData.Settings.WebserviceConnection);

            } catch {
                throw;
            }
        }
    }
}
