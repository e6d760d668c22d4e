/*
 * Records or clears a sync's error code on its zp_Sync_Projects row, and reads the current code
 * with its criticality from zp_Sync_ErrorCodes. RaiseError first calls GetErrorData and stops if
 * the stored code is critical, so it never replaces or clears a critical code. Otherwise the
 * reserved code ERROR_CLEAR sets ErrorCode to NULL, and any other code is written, with optional
 * detail text added to zp_Sync_Projects_Errors.
 */
using System.Data;
using ZenvoLix.Transfer.Models;
using LorraLix.DataAccess;

namespace ZenvoLix.Transfer.Shared;

/// <summary>
/// Represents an object that handles the Errors retrieved by other objects.
/// </summary>
/// <param name="_dataAccessor">
/// Injected instance of database accessor.
/// </param>
internal class ErrorHandler(IDataAccessor _dataAccessor) : IErrorHandler
{
    /// <inheritdoc/>
    public bool RaiseError(TransferDataModel? transferData, string errorCode, string errorDetails)
    {
        // Returns false for a missing transfer or code. A later true means a write was sent, not
        // that a row changed.
        if (transferData == null || errorCode == null)
        {
            return false;
        }

        ErrorData errorData = this.GetErrorData(transferData);
        // Once a critical code is stored, every later call returns false without touching the
        // database.
        if (errorData.IsCritical)
        {
            return false;
        }

        try
        {
            // ERROR_CLEAR is compared exactly, so any other casing is stored as an ordinary code.
            if (errorCode == "ERROR_CLEAR")
            {
                this.ClearErrorCode(transferData);
            }
            else
            {
                this.WriteErrorCode(transferData, errorCode, errorDetails);
            }
        }
        catch
        {
            throw;
        }

        return true;
    }

    private void ClearErrorCode(TransferDataModel transferData)
    {
        string sql = @"
                UPDATE
                    zp_Sync_Projects
                SET
                    ErrorCode = NULL,
                    ModifyDate = $modifyDate
                WHERE
                    SyncID = $syncID
                ;";

        List<DataParameter> parameters =
        [
            new DataParameter { Key = "$syncID", Value = transferData.SyncID },
            new DataParameter { Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") }
        ];

        try
        {
            _dataAccessor.Execute([new DataRequest(sql, parameters, null)], "");
        }
        catch
        {
            throw;
        }
    }

    private void WriteErrorCode(TransferDataModel transferData, string errorCode, string errorDetails)
    {
        List<DataRequest> requests = [];
        string sql;
        List<DataParameter> parameters;

        // The WHERE clause repeats the criticality check in SQL, so a critical code present when
        // the statement runs is kept. IFNULL maps a NULL code to '' because NULL NOT IN (...) is
        // never true, which would otherwise skip every project that has no code at all.
        sql = @"
                UPDATE
                    zp_Sync_Projects
                SET
                    ErrorCode = $errorCode,
                    ModifyDate = $modifyDate
                WHERE
                    SyncID = $syncID
                    AND IFNULL(ErrorCode, '') NOT IN
                        (
                            SELECT
                                ErrorCode
                            FROM
                                zp_Sync_ErrorCodes
                            WHERE
                                IsCritical = 1
                        )
                ;";
        parameters =
        [
            new DataParameter { Key = "$errorCode", Value = errorCode },
            new DataParameter { Key = "$syncID", Value = transferData.SyncID },
            new DataParameter { Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") }
        ];
        requests.Add(new DataRequest(sql, parameters, null));

        // Details are logged only when non-empty. Both requests go to one Execute call, with the
        // update first.
        if (errorDetails != string.Empty)
        {
            sql = @"
                    INSERT INTO zp_Sync_Projects_Errors (SyncID, Error, CreateDate)
                    VALUES
                        (
                            $syncID,
                            $error,
                            $createDate
                        )
                    ";
            parameters =
            [
                new DataParameter { Key = "$error", Value = errorDetails },
                new DataParameter { Key = "$syncID", Value = transferData.SyncID },
                new DataParameter { Key = "$createDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") }
            ];
            requests.Add(new DataRequest(sql, parameters, null));
        }

        try
        {
            _dataAccessor.Execute(requests, "");
        }
        catch
        {
            throw;
        }
    }

    /// <inheritdoc/>
    public ErrorData GetErrorData(TransferDataModel transferData)
    {
        // The inner join drops the row when ErrorCode is NULL or missing from zp_Sync_ErrorCodes,
        // so such projects read as having no error.
        string sql = @"
                    SELECT
                        sync.ErrorCode,
                        codes.IsCritical
                    FROM
                        zp_Sync_Projects AS sync
                        INNER JOIN zp_Sync_ErrorCodes AS codes
                            ON sync.ErrorCode = codes.ErrorCode
                    WHERE
                        SyncID = $syncID
                    ;";

        List<DataParameter> parameters =
        [
            new DataParameter { Key = "$syncID", Value = transferData.SyncID }
        ];

        try
        {
            DataSet? dataSet = _dataAccessor.Retrieve(new DataRequest(sql, parameters, null), "");
            // Anything other than exactly one row gives an empty, non-critical result. IsCritical
            // counts only when its text is "1".
            if (dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count == 1)
            {
                return new ErrorData((dataSet.Tables[0].Rows[0]["ErrorCode"].ToString() ?? ""),
                    dataSet.Tables[0].Rows[0]["IsCritical"].ToString() == "1");
            }

            return new ErrorData(string.Empty, false);
        }
        catch
        {
            throw;
        }
    }
}
