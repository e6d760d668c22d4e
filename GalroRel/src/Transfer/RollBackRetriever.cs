/*
 * Reads every restart row whose status is 'Pending', joined to its sync row and that sync's
 * project, and turns each one into rollback data for the transfer loop. Each row becomes a
 * TransferDataModel built with the caller's settings. That model is wrapped together with the
 * restart's client and server statuses. TransferManager calls this on every pass of its worker
 * loop.
 */
using System.Collections.Generic;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;
using LorraLix.Models;
using GalroRel.Models;

namespace GalroRel.Transfer
{
    internal class RollBackRetriever : IRollBackRetriever
    {
        private IDataAccessor _dataAccessor;

        public RollBackRetriever(
            IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        public List<TransferRollBackData> Retrieve(
            Settings settings)
        {
            try
            {
                // Stays empty, and is returned empty, when no restart is pending.
                var rollBacks = new List<TransferRollBackData>();
                var sqlString =
                    @"
                    SELECT
                        Syncs.SyncID,
                        Syncs.TransferToken,
                        Syncs.ProjectID,
                        Projects.ProjectUserToken,
                        Syncs.ClientToken,
                        Syncs.TransferType,
                        Syncs.TransferStatus,
                        Syncs.EmailMessage,
                        Syncs.UpdateAccess,
                        Syncs.CreateDate,
                        Projects.LocalRootFolder,
                        Restarts.RestartClientStatus,
                        Restarts.RestartServerStatus
                    FROM
                        zp_Sync_Restarts AS Restarts
                        INNER JOIN zp_Sync_Projects AS Syncs
                            ON Restarts.SyncID = Syncs.SyncID
                        INNER JOIN zp_Projects AS Projects
                            ON Syncs.ProjecTID = Projects.ProjectID
                    WHERE
                        Restarts.Status = 'Pending'
                    ;";

                // Only the first table of the returned set is read.
                var dataTable =
                    _dataAccessor.Retrieve(new DataRequest(sqlString), "")
                    .Tables[0];

                foreach (System.Data.DataRow row in dataTable.Rows)
                {
                    // A NULL column arrives as DBNull, whose ToString gives an empty string, so
                    // NULL columns reach the model as empty strings.
                    var _syncID = row["SyncID"].ToString();

                    // Each required column is checked in turn, and a failed check drops just this
                    // row while later rows are still read.
                    if (_syncID == null)
                        continue;

                    var _projectID = row["ProjectID"].ToString();

                    if (_projectID == null)
                        continue;

                    var _projectUserToken = row["ProjectUserToken"].ToString();

                    if (_projectUserToken == null)
                        continue;

                    // TransferToken is the one column with no skip check; it falls back to an
                    // empty string.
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

                    // UpdateAccess becomes true only when its text is exactly "1"; "0", an empty
                    // string or any other text gives false.
                    var _updateAccess = row["UpdateAccess"].ToString();

                    if (_updateAccess == null)
                        continue;

                    var _createDate = row["CreateDate"].ToString();

                    if (_createDate == null)
                        continue;

                    // These two statuses come from the restart row, not from the sync row.
                    var _restartClient = row["RestartClientStatus"].ToString();

                    if (_restartClient == null)
                        continue;

                    var _restartServer = row["RestartServerStatus"].ToString();

                    if (_restartServer == null)
                        continue;

                    // The restart statuses travel with the transfer data, and TransferManager
                    // hands them to the rollback processor as TargetClientStatus and
                    // TargetServerStatus.
                    rollBacks.Add(new TransferRollBackData(
                        new TransferDataModel(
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
                            settings),
                        _restartClient,
                        _restartServer));
                }

                return rollBacks;
            }
            catch
            {
                // Errors from the query, or from reading a column the result lacks, are rethrown
                // unchanged, and TransferManager's loop catches and logs them.
                throw;
            }
        }
    }
}
