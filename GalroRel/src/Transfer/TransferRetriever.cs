/*
 * Loads the sync rows that still need transfer work, each joined to its project, and turns them
 * into TransferDataModel objects built with the caller's settings. TransferManager calls this only
 * when no transfer is running and starts the first row it gets back.
 */
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;
using LorraLix.Models;

namespace GalroRel.Transfer
{
    internal class TransferRetriever : ITransferRetriever
    {
        IDataAccessor _dataAccessor;

        public TransferRetriever(
            IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        public List<TransferDataModel> Retrieve(
            Settings settings)
        {
            var result = new List<TransferDataModel>();

            // A row is dropped when both statuses are COMPLETE, with the client status compared
            // case-insensitively. For example, client 'complete' with server 'COMPLETE' is
            // dropped, while client 'COMPLETE' with server 'PENDING' stays. A row is also dropped
            // when either status contains CANCELLED or ERROR, when the project type starts with
            // DELETE, or when the sync's error code is marked critical, unless that code is
            // FORCE_STOP. A NULL ErrorCode matches no error row, so it never blocks a sync.
            var sqlString =
                @"
                SELECT
                    sync.SyncID,
                    sync.ProjectID,
                    project.ProjectUserToken,
                    sync.ClientToken,
                    sync.TransferToken,
                    sync.TransferType,
                    sync.TransferStatus,
                    sync.EmailMessage,
                    sync.UpdateAccess,
                    sync.CreateDate,
                    project.LocalRootFolder
                FROM
                    zp_Sync_Projects AS sync
                    INNER JOIN zp_Projects AS project
                        ON sync.ProjectID = project.ProjectID
                WHERE
                    NOT (
                            UPPER(sync.TransferStatus) = 'COMPLETE'
                            AND sync.ServerTransferStatus = 'COMPLETE'
                        )
                    AND sync.TransferStatus NOT LIKE '%CANCELLED%'
                    AND sync.TransferStatus NOT LIKE '%ERROR%'
                    AND sync.ServerTransferStatus NOT LIKE '%CANCELLED%'
                    AND sync.ServerTransferStatus NOT LIKE '%ERROR%'
                    AND project.ProjectType NOT LIKE 'DELETE%'
                    AND NOT EXISTS
                        (
                            SELECT
                                'x'
                            FROM
                                zp_Sync_ErrorCodes AS errorCode
                            WHERE
                                errorCode.ErrorCode = sync.ErrorCode
                                AND errorCode.IsCritical = 1
                                AND errorCode.ErrorCode <> 'FORCE_STOP'
                        )
                ;";

            try
            {
                // The query has no ORDER BY, so row order, and with it which transfer starts
                // first, is left to the database.
                var dataTable =
                    _dataAccessor.Retrieve(new DataRequest(sqlString), "")
                    .Tables[0];

                foreach (System.Data.DataRow row in dataTable.Rows)
                {
                    // NULL columns arrive as DBNull, whose ToString gives an empty string, so they
                    // reach the model as empty strings.
                    var _syncID = row["SyncID"].ToString();

                    if (_syncID == null)
                        continue;

                    var _projectID = row["ProjectID"].ToString();

                    if (_projectID == null)
                        continue;

                    var _projectUserToken = row["ProjectUserToken"].ToString();

                    if (_projectUserToken == null)
                        continue;

                    // TransferToken is the one column with no skip check.
                    var _transferToken = row["TransferToken"].ToString() ?? "";

                    var _transferType = row["TransferType"].ToString();

                    if (_transferType == null)
                        continue;

                    var _transferStatus = row["TransferStatus"].ToString();

                    if (_transferStatus == null)
                        continue;

                    var _clientToken = row["ClientToken"].ToString();

                    if (_clientToken == null)
                        continue;

                    var _localRootFolder = row["LocalRootFolder"].ToString();

                    if (_localRootFolder == null)
                        continue;

                    var _emailMessage = row["EmailMessage"].ToString();

                    if (_emailMessage == null)
                        continue;

                    // UpdateAccess is true only for the exact text "1".
                    var _updateAccess = row["UpdateAccess"].ToString();

                    if (_updateAccess == null)
                        continue;

                    var _createDate = row["CreateDate"].ToString();

                    if (_createDate == null)
                        continue;

                    result.Add(new TransferDataModel(
                        _syncID,
                        _projectID,
                        _projectUserToken,
                        _transferToken,
                        _transferType,
                        _transferStatus,
                        _clientToken,
                        _localRootFolder,
                        _emailMessage,
                        _updateAccess == "1",
                        _createDate,
                        settings));
                }

                return result;
            }
            catch
            {
                // The error is rethrown unchanged; TransferManager's loop logs it and tries again
                // on its next pass.
                throw;
            }
        }
    }
}
