/*
 * Clears the staged change lists of one sync. The zp_Sync_Projects_Files and
 * zp_Sync_Projects_Folders rows that carry the transfer's SyncID are deleted by two requests
 * handed to the data accessor in a single Execute call.
 */
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.RollBack
{
    internal class RollBackUpload_PrepareChanges
        : IRollBackUpload_PrepareChanges
    {

        #region Private Attributes

        private IDataAccessor dataAccessor;

        #endregion

        #region Constructor

        public RollBackUpload_PrepareChanges(IDataAccessor _dataAccessor)
        {

            dataAccessor = _dataAccessor;

        }

        #endregion

        #region Public Methods

        public void RollBack(TransferDataModel transferData) {

            try
            {

                // One parameter list serves both DELETE statements, since each needs only $syncID.
                List<DataParameter> parameterList = [
                    new DataParameter()
                    {
                        Key = "$syncID",
                        Value = transferData.SyncID
                    },
                ];

                List<DataRequest> dataRequestList = [];
                string query = @"
                    DELETE
                    FROM
                        zp_Sync_Projects_Files
                    WHERE
                        SyncID = $syncID
                    ;";
                dataRequestList.Add(new DataRequest(
                    query: query,
                    parameters: parameterList));

                // Folder rows are queued after file rows, so the request list deletes files first
                // and then folders.
                query = @"
                    DELETE
                        FROM
                            zp_Sync_Projects_Folders
                        WHERE
                            SyncID = $syncID
                        ;";
                dataRequestList.Add(new DataRequest(
                    query: query,
                    parameters: parameterList));

                // Both requests go in one call, and if it throws, the exception reaches the caller
                // through the rethrow below.
                dataAccessor.Execute(dataRequestList);

            }
            catch {

                throw;

            }

        }

        #endregion

    }
}
