using System;
using System.Web;
using Microsoft.Extensions.DependencyInjection;
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    /// <summary>
    /// This class is used to request the status from the server.
    /// </summary>
    class ServerStatusRequester : IServerStatusRequester
    {
        private ITransferStatusGetter transferStatusGetter;
        private IServerStatusConverter serverStatusConverter;
        private IServerStatusSetter serverStatusSetter;
        private ISubStageProcessor subStageProcessor;

        

        /// <summary>
        /// Constructor with required dependencies.
        /// </summary>
        /// <param name="_transferStatusGetter">The global transfer status getter object.</param>
        /// <param name="_serverStatusConverter">The global server status converter object.</param>
        /// <param name="_serverStatusSetterLocal">The local server status setter object.</param>
        /// <param name="_subStageProcessorLocal">The global sub stage processor object.</param>
        public ServerStatusRequester(ITransferStatusGetter _transferStatusGetter, IServerStatusConverter _serverStatusConverter, [FromKeyedServices("local")] IServerStatusSetter _serverStatusSetterLocal, ISubStageProcessor _subStageProcessorLocal)
        {
            transferStatusGetter = _transferStatusGetter;
            serverStatusConverter = _serverStatusConverter;
            // The keyed "local" setter is injected, so fetched status is written to the local
            // database, not back to the webservice.
            serverStatusSetter = _serverStatusSetterLocal;
            subStageProcessor = _subStageProcessorLocal;
        }

        /// <summary>
        /// Request the server status.
        /// </summary>
        /// <param name="transferData">Data object for syncing.</param>
        /// <returns>The new status or null if nothing changed.</returns>
        public string? Request(TransferDataModel transferData)
        {
            try
            {
                // request the status from the server
                string? output = transferStatusGetter.GetStatus(transferData);
                ServerStatusData? serverStatus = serverStatusConverter.Convert(output);
                // Null means no new server data, so neither the database nor the stage log is
                // touched.
                if (serverStatus == null)
                {
                    return null;
                }

                // set the status in the database
                serverStatusSetter.SetStatus(transferData, serverStatus);

                // set the stage
                subStageProcessor.AddMessage(transferData, serverStatus.StageDescription, serverStatus.StageMaxValue, serverStatus.StageValue);

                return serverStatus.OverallStatus;
            }
            catch
            {
                throw;
            }
        }
    }
}
