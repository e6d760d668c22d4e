using System;
using System.Collections.Generic;
using LorraLix.DataAccess;
using ZenvoLix.Transfer.Models;

namespace ZenvoLix.Transfer.Shared
{
    /// <summary>
    /// This class is used to set the server status locally.
    /// </summary>
    class ServerStatusSetter_Local : IServerStatusSetter
    {
        private IDataAccessor dataAccessor;



        /// <summary>
        /// Constructor with required dependencies.
        /// </summary>
        /// <param name="_dataAccessor">The global IDataAccessor object.</param>
        public ServerStatusSetter_Local(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// Setup the status locally.
        /// </summary>
        /// <param name="transferData">Data object for syncing.</param>
        /// <param name="serverStatus">The server status data object.</param>
        public void SetStatus(TransferDataModel transferData, ServerStatusData serverStatus)
        {
            try
            {
                string query =
                    """

                    UPDATE
                        zp_Sync_Projects
                    SET
                        ServerTransferStatus = $serverTransferStatus,
                        ServerErrorMessage = $serverErrorMessage,
                        ModifyDate = $modifyDate
                    WHERE
                        SyncID = $syncID
                    ;
                    """;
                // The row is matched by SyncID, not ClientToken as in the handshake; a SyncID with
                // no row updates nothing.
                List<DataParameter> parameters =
                [
                    new DataParameter { Key = "$serverTransferStatus", Value = serverStatus.OverallStatus },
                    new DataParameter { Key = "$serverErrorMessage", Value = serverStatus.ServerErrorMessage },
                    new DataParameter { Key = "$syncID", Value = transferData.SyncID },
                    new DataParameter { Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                ];

                dataAccessor.Execute([new DataRequest(query, parameters)]);
            }
            catch
            {
                throw;
            }
        }
    }
}
