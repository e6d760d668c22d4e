/*
 * Sends the remote RestartSyncStart request for a transfer to the configured webservice
 * connection, identifying the transfer by its version, user-device, device and transfer tokens.
 * The string that MakeRequest returns is discarded, and any exception from the call reaches the
 * caller unchanged.
 */
using ZenvoLix.Transfer.Models;
using LorraLix.ExternalAccess;

namespace ZenvoLix.Transfer.RollBack {
    internal class RestartTransferExternal : IRestartTransferExternal {
        private IExternalAccessor externalAccess;
        public RestartTransferExternal(IExternalAccessor _externalAccess) {
            externalAccess = _externalAccess;
        }

        /// <summary>
        /// Notifies the server that an error has occured, and we're planning to restart the transfer.
        /// </summary>
        /// <param name="transferData"></param>
        public void Restart(TransferDataModel transferData) {
            try {
                // TransferStatusGetter sends the same four keys, so both requests identify the
                // transfer in the same way.
                Dictionary<string, string> parameters = new () { { "versionToken", transferData.Settings.VersionToken }
                                                               , { "userDeviceToken", transferData.ProjectUserToken }
                                                               , { "deviceID", transferData.Settings.DeviceToken }
                                                               , { "transferToken", transferData.TransferToken }
                };
                externalAccess.MakeRequest("RestartSyncStart"
                                           , parameters
                                           , transferData.Settings.WebserviceConnection);
            } catch {
                throw;
            }
        }
    }
}
