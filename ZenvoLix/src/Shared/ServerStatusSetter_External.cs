using System.Collections.Generic;
using LorraLix.ExternalAccess;
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    /// <summary>
    /// This class is used to set the server status in the webservice.
    /// </summary>
    class ServerStatusSetter_External : IServerStatusSetter
    {
        private IExternalAccessor externalAccess;



        /// <summary>
        /// Constructor with required dependencies.
        /// </summary>
        /// <param name="_externalAccess">The global IExternalAccessor object.</param>
        public ServerStatusSetter_External(IExternalAccessor _externalAccess)
        {
            externalAccess = _externalAccess;
        }

        /// <summary>
        /// Update the server status in the webservice.
        /// </summary>
        /// <param name="transferData">Data object for syncing.</param>
        /// <param name="serverStatus">The server status data object.</param>
        public void SetStatus(TransferDataModel transferData, ServerStatusData serverStatus)
        {
            try
            {
                // Only the overall status is sent; the stage description, values and error message
                // are not.
                Dictionary<string, string> arguments = new Dictionary<string, string>()
                {
                    { "versionToken", transferData.Settings.VersionToken },
                    { "userDeviceToken", transferData.ProjectUserToken },
                    { "deviceID", transferData.Settings.DeviceToken },
                    { "transferToken", transferData.TransferToken },
                    { "status", serverStatus.OverallStatus }
                };
                // The response is ignored; only an exception from MakeRequest signals failure.
                externalAccess.MakeRequest("SetTransferStatus", arguments, transferData.Settings.WebserviceConnection);
            }
            catch
            {
                throw;
            }
        }
    }
}
