/*
 * Builds a TransferStatusModel from the local sync tables. GetStatus first picks one transfer row
 * with a UNION query and checks or parses each column of it. It then runs a second query for the
 * newest sub-stage message of that transfer's current stage. When a column cannot be read or
 * parsed, the method ends early with a model that carries an explanatory text and has the critical
 * flag set. GetErrorStatus separately reads the error code of the most recently created sync row.
 * The two methods share only the injected data accessor and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GalmeFen.Helper;
using GalmeFen.Models;
using LorraLix.DataAccess;

namespace GalmeFen.Transfers
{
    /// <summary>
    /// Reads the status of the most relevant transfer for the current project from the local
    /// database and turns it into a TransferStatusModel.
    /// </summary>
    public class TransferStatusLocal : ITransferStatusLocal
    {
        /// <summary>
        /// Set only by the constructor. GetStatus issues one or two retrievals through it and
        /// GetErrorStatus one.
        /// </summary>
        private IDataAccessor dataAccessor;

        public TransferStatusLocal(IDataAccessor _dataAccessor)
        {
            dataAccessor = _dataAccessor;
        }

        /// <summary>
        /// In both UNION branches, CurrentStage is the larger OrderBy of the client and server
        /// status rows, so a transfer counts as being at whichever side is further along. Example:
        /// client OrderBy 3 and server OrderBy 5 give CurrentStage 5. StageCount is the highest
        /// OrderBy defined for the transfer type. Description prefers a non-empty
        /// ServerErrorMessage, then the error code's description, then the description of the
        /// status that won. Because the status joins are inner joins, a sync row whose status names
        /// have no matching status row for its type never appears.
        /// </summary>
        public TransferStatusModel GetStatus()
        {
            // The first branch yields the unfinished transfer that has no critical error (OrderBy
            // 0); the second yields the newest transfer by SyncID, but only when it holds a
            // critical error (OrderBy 1). Ordering by OrderBy then ModifyDate DESC makes an
            // unfinished transfer win over a critical error, and the newest one win among several.
            string request = @"
                SELECT
                    projects.ProjectUserToken,
                    projects.DisplayName ProjectName,
                    sync.SyncID,
                    sync.TransferType,
                    sync.TransferSize,
                    CASE
                        WHEN clientStatus.OrderBy >= serverStatus.OrderBy THEN
                            clientStatus.OrderBy
                        ELSE
                            serverStatus.OrderBy
                        END AS CurrentStage,
                    (
                        SELECT
                            MAX(OrderBy)
                        FROM
                            zp_Sync_Statuses AS allStatuses
                        WHERE
                            allStatuses.SyncType = sync.TransferType
                        ) AS StageCount,
                    CASE
                        WHEN sync.ServerErrorMessage <> '' THEN
                            sync.ServerErrorMessage
                        WHEN errors.ErrorCodeID IS NOT NULL THEN
                            errors.Description
                        WHEN clientStatus.OrderBy >= serverStatus.OrderBy THEN
                            clientStatus.Description
                        ELSE
                            serverStatus.Description
                        END AS Description,
                    0 AS IsCritialError,
                    0 AS OrderBy,
                    sync.ModifyDate
                FROM
                    zp_Projects AS projects
                    INNER JOIN zp_Sync_Projects AS sync
                        ON sync.ProjectID = projects.ProjectID
                    INNER JOIN zp_Sync_Statuses AS clientStatus
                        ON clientStatus.SyncType = sync.TransferType
                        AND clientStatus.StatusName = sync.TransferStatus
                        AND clientStatus.IsClient = 1
                    INNER JOIN zp_Sync_Statuses AS serverStatus
                        ON serverStatus.SyncType = sync.TransferType
                        AND serverStatus.StatusName = sync.ServerTransferStatus
                        AND serverStatus.IsClient = 0
                    LEFT JOIN zp_Sync_ErrorCodes AS errors
                        ON errors.ErrorCode = sync.ErrorCode
                WHERE
                    NOT
                        (
                            sync.TransferStatus = 'Complete'
                            AND sync.serverTransferStatus = 'COMPLETE'
                        )
                    AND
                        (
                            errors.ErrorCodeID is NULL
                            OR
                            errors.IsCritical = 0
                        )
                UNION
                SELECT
                    LatestTransfer.ProjectUserToken,
                    LatestTransfer.ProjectName,
                    LatestTransfer.SyncID,
                    LatestTransfer.TransferType,
                    LatestTransfer.TransferSize,
                    LatestTransfer.CurrentStage,
                    LatestTransfer.StageCount,
                    LatestTransfer.Description,
                    LatestTransfer.IsCritialError,
                    LatestTransfer.OrderBy,
                    LatestTransfer.ModifyDate
                FROM
                    (
                        SELECT
                            projects.ProjectUserToken,
                            projects.DisplayName ProjectName,
                            sync.SyncID,
                            sync.TransferType,
                            sync.TransferSize,
                            CASE
                                WHEN clientStatus.OrderBy >= serverStatus.OrderBy THEN
                                    clientStatus.OrderBy
                                ELSE
                                    serverStatus.OrderBy
                                END AS CurrentStage,
                            (
                                SELECT
                                    MAX(OrderBy)
                                FROM
                                    zp_Sync_Statuses AS allStatuses
                                WHERE
                                    allStatuses.SyncType = sync.TransferType
                                ) AS StageCount,
                            CASE
                                WHEN sync.ServerErrorMessage <> '' THEN
                                    sync.ServerErrorMessage
                                WHEN errors.ErrorCodeID IS NOT NULL THEN
                                    errors.Description
                                WHEN clientStatus.OrderBy >= serverStatus.OrderBy THEN
                                    clientStatus.Description
                                ELSE
                                    serverStatus.Description
                                END AS Description,
                            CASE
                                WHEN errors.IsCritical = 1 THEN
                                    1
                                ELSE
                                    0
                                END AS IsCritialError,
                            1 AS OrderBy,
                            sync.ModifyDate
                        FROM
                            zp_Projects AS projects
                            INNER JOIN zp_Sync_Projects AS sync
                                ON sync.ProjectID = projects.ProjectID
                            INNER JOIN zp_Sync_Statuses AS clientStatus
                                ON clientStatus.SyncType = sync.TransferType
                                AND clientStatus.StatusName = sync.TransferStatus
                                AND clientStatus.IsClient = 1
                            INNER JOIN zp_Sync_Statuses AS serverStatus
                                ON serverStatus.SyncType = sync.TransferType
                                AND serverStatus.StatusName = sync.ServerTransferStatus
                                AND serverStatus.IsClient = 0
                            LEFT JOIN zp_Sync_ErrorCodes AS errors
                                ON errors.ErrorCode = sync.ErrorCode
                        ORDER BY
                            sync.SyncID DESC
                        LIMIT 1
                    ) AS LatestTransfer
                WHERE
                    LatestTransfer.IsCritialError = 1
                ORDER BY
                    OrderBy,
                    ModifyDate DESC
                LIMIT 1
                ;";

            // The outer ORDER BY and LIMIT 1 leave at most one row, so only the first row of the
            // first table is read below.
            try
            {
                // Either branch can return nothing, for example when the only transfers are
                // complete and the newest one has no critical error; that case takes the "No stage
                // information found" path below.
                var dataResult = dataAccessor.Retrieve(new DataRequest(request), "");
                // Do we have a Status?
                if ((dataResult.Tables.Count >= 1) && (dataResult.Tables[0].Rows.Count >= 1))
                {
                    // Does Project User Token exist in current Status?
                    var projectUserToken = dataResult.Tables[0].Rows[0]["ProjectUserToken"].ToString();
                    // DataRow values give "" for DBNull through ToString, so these null checks
                    // only guard the nullable annotation; an empty column passes through as an
                    // empty string.
                    if (projectUserToken == null)
                    {
                        // Every early failure returns an empty token and name, Upload, zero sizes
                        // and stages and the critical flag true, so the message field holds the
                        // reason instead of a stage description.
                        return new TransferStatusModel(string.Empty, string.Empty, TransferTypes.Upload, 0, 0, 0, "Unable to find project user token", 0, 0, "", true);
                    }

                    // Does Project Name exist in current Status?
                    var projectName = dataResult.Tables[0].Rows[0]["ProjectName"].ToString();
                    if (projectName == null)
                    {
                        return  new TransferStatusModel(string.Empty, string.Empty, TransferTypes.Upload, 0, 0, 0, "Unable to find project name", 0, 0, "", true);
                    }

                    // Does Sync ID exist in current Stage?
                    var syncID = dataResult.Tables[0].Rows[0]["SyncID"].ToString();
                    // SyncID is kept in its string form and bound unchanged as $syncID in the
                    // sub-stage query further down.
                    if (syncID == null)
                    {
                        return new TransferStatusModel(string.Empty, string.Empty, TransferTypes.Upload, 0, 0, 0, "Unable to find sync ID", 0, 0, "", true);
                    }

                    // Is Current Stage number valid?
                    if (!int.TryParse(dataResult.Tables[0].Rows[0]["CurrentStage"].ToString(), out int currentStage))
                    {
                        // A NULL or non-numeric CurrentStage ends up here, because its text is
                        // either empty or not an integer.
                        return new TransferStatusModel(string.Empty, string.Empty, TransferTypes.Upload, 0, 0, 0, "Unable to determine current stage", 0, 0, "", true);
                    }

                    // Is Total Stage number valid?
                    if (!int.TryParse(dataResult.Tables[0].Rows[0]["StageCount"].ToString(), out int stageCount))
                    {
                        // StageCount comes from MAX(OrderBy); it fails here only when that text is
                        // empty or not an integer.
                        return new TransferStatusModel(string.Empty, string.Empty, TransferTypes.Upload, 0, 0, 0, "Unable to determine total stages", 0, 0, "", true);
                    }

                    // Is Transfer Size valid?
                    if (!long.TryParse(dataResult.Tables[0].Rows[0]["TransferSize"].ToString(), out long transferSize))
                    {
                        // This message repeats the stage-count text even though the check here is
                        // on the transfer size.
                        return new TransferStatusModel(string.Empty, string.Empty, TransferTypes.Upload, 0, 0, 0, "Unable to determine total stages", 0, 0, "", true);
                    }

                    // Does Transfer Type exist?
                    var transferTypeString = dataResult.Tables[0].Rows[0]["TransferType"].ToString();
                    // The text is compared exactly in the switch below, so a value in different
                    // letter case, such as "syncdown", maps to Upload.
                    if (transferTypeString == null)
                    {
                        return new TransferStatusModel(string.Empty, string.Empty, TransferTypes.Upload, 0, 0, 0, "Unable to find transfer type", 0, 0, "", true);
                    }
                    // Any value other than SYNCDOWN, including an unknown one, is treated as an
                    // upload.
                    var transferType =
                        transferTypeString switch
                        {
                            "SYNCUP" => TransferTypes.Upload,
                            "SYNCDOWN" => TransferTypes.Download,
                            _ => TransferTypes.Upload
                        };

                    // Does current Stage Description exist?
                    var description = dataResult.Tables[0].Rows[0]["Description"].ToString();
                    if (description == null)
                    {
                        return new TransferStatusModel(string.Empty, string.Empty, TransferTypes.Upload, 0, 0, 0, "Unable to find description", 0, 0, "", true);
                    }

                    // Is current stage a critical error
                    var critical = dataResult.Tables[0].Rows[0]["IsCritialError"].ToString() == "1";

                    // Stays 0, 0 and "" when the transfer has no sub-stage row, and is then
                    // returned as is.
                    var subStageMaxValue = 0;
                    // These defaults are overwritten only when a sub-stage row is found and both
                    // of its numbers parse.
                    var subStageValue = 0;
                    var subStageDescription = "";

                    // Check for Sub-Stage
                    request = @"
                        SELECT
                            messages.Value,
                            messages.MaxValue,
                            messages.Description
                        FROM
                            zp_Sync_Projects_Status AS messages
                        WHERE
                            messages.SyncID = $syncID
                            AND messages.SyncStatusID = 
                                (                    
                                    SELECT
                                        CASE
                                            WHEN clientStatus.OrderBy >= serverStatus.OrderBy THEN
                                                clientStatus.SyncStatusID
                                            ELSE
                                                serverStatus.SyncStatusID
                                            END AS SyncStatusID
                                    FROM
                                        zp_Sync_Projects AS sync
                                        INNER JOIN zp_Sync_Statuses AS clientStatus
                                            ON clientStatus.SyncType = sync.TransferType
                                            AND clientStatus.StatusName = sync.TransferStatus
                                            AND clientStatus.IsClient = 1
                                        INNER JOIN zp_Sync_Statuses AS serverStatus
                                            ON serverStatus.SyncType = sync.TransferType
                                            AND serverStatus.StatusName = sync.ServerTransferStatus
                                            AND serverStatus.IsClient = 0
                                    WHERE
                                        sync.SyncID = $syncID
                                )
                        ORDER BY
                            messages.SyncProjectStatusID DESC
                        LIMIT 1
                        ;";

                    // The sync ID is passed as a parameter rather than built into the SQL text.
                    var subStage = dataAccessor.Retrieve(
                            new DataRequest(request, new List<DataParameter> {
                                new DataParameter { Key = "$syncID", Value = syncID },
                            })
                            , "");

                    // The sub-stage query recomputes the winning status ID with the same
                    // larger-OrderBy rule as CurrentStage, so the message belongs to the stage
                    // being reported. Among several messages for that stage, the one with the
                    // highest SyncProjectStatusID is used. Example: messages 12 and 15 exist for
                    // the same SyncID and status, so the Value, MaxValue and Description of 15 are
                    // returned.
                    if ((subStage.Tables.Count >= 1) && (subStage.Tables[0].Rows.Count >= 1))
                    {
                        // MaxValue is parsed before Value, so when MaxValue fails, Value is never
                        // examined.
                        if (!int.TryParse(subStage.Tables[0].Rows[0]["MaxValue"].ToString(), out subStageMaxValue))
                        {
                            // Sub-stage failures keep the main stage details and put the error
                            // text in the sub-stage description field.
                            return new TransferStatusModel(string.Empty, string.Empty, transferType, transferSize, stageCount, currentStage, description, 0, 0, "Unable to find sub-stage max value", true);
                        }

                        // Value is not compared with MaxValue, so a Value above MaxValue is passed
                        // through as it is.
                        if (!int.TryParse(subStage.Tables[0].Rows[0]["Value"].ToString(), out subStageValue))
                        {
                            return new TransferStatusModel(string.Empty, string.Empty, transferType, transferSize, stageCount, currentStage, description, 0, 0, "Unable to find sub-stage current value", true);
                        }

                        // A NULL description reads as "" here, so a sub-stage row that carries
                        // only numbers still reaches the normal return with an empty description.
                        subStageDescription = subStage.Tables[0].Rows[0]["Description"].ToString();
                        if (subStageDescription == null)
                        {
                            return new TransferStatusModel(string.Empty, string.Empty, TransferTypes.Upload, 0, 0, 0, "Unable to find sub-stage description", 0, 0, "", true);
                        }
                    }

                    // critical is true only for a row from the second UNION branch whose error
                    // code has IsCritical 1, because the first branch always selects 0.
                    return new TransferStatusModel(projectUserToken, projectName, transferType, transferSize, stageCount, currentStage, description, subStageMaxValue, subStageValue, subStageDescription, critical);
                }
                else
                {
                    // No status found 
                    return new TransferStatusModel(string.Empty, string.Empty, TransferTypes.Upload, 0, 0, 0, "No stage information found", 0, 0, "", false);
                }

            }
            catch
            {
                // Errors from either query reach the caller; no partially filled model is
                // returned.
                throw;
            }
        }

        /// <summary>
        /// Returns the ErrorCode of the most recently created sync row, or null when the table is
        /// empty. A row whose ErrorCode is NULL gives "" rather than null.
        /// </summary>
        public string? GetErrorStatus()
        {
            // This query orders by CreateDate and has no filter on status or project. It can
            // therefore return the code of a completed transfer, and it can pick a different row
            // than GetStatus, which orders its latest transfer by SyncID.
            string request = @"
                SELECT
                    ErrorCode
                FROM
                    zp_Sync_Projects
                ORDER BY
                    CreateDate DESC
                LIMIT 1
                ;";

            try
            {
                // The caller has to tell null, meaning no sync rows at all, from "", meaning the
                // newest row carries no code.
                var dataResult = dataAccessor.Retrieve(new DataRequest(request), "");

                // Do we have a error code?
                if ((dataResult.Tables.Count == 0) || (dataResult.Tables[0].Rows.Count == 0))
                {
                    // No active project syncing
                    return null;
                }
                // Return error code, if exists
                return dataResult.Tables[0].Rows[0]["ErrorCode"].ToString();
            }
            catch
            {
                throw;
            }
        }

    }
}
