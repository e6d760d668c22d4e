using GalmeFen.Helper;
using LorraLix.DataAccess;

namespace GalmeFen.Transfers;

/// <summary>
/// Queues a transfer by inserting a zp_Sync_Projects row. The row starts with status
/// 'ServerHandshake' and server status 'REQUESTED'; the transfer query counts only rows that
/// reached 'Complete'/'COMPLETE'.
/// </summary>
public class ScheduleTransferLocal : IScheduleTransferLocal
{
    private IDataAccessor dataAccessor;

    public ScheduleTransferLocal(IDataAccessor _dataAccessor)
    {
        dataAccessor = _dataAccessor;
    }

    #region Public Methods

    /// <summary>
    /// Schedule a Transfer on the SQLite Database
    /// </summary>
    /// <param name="projectUserToken">Project that the user is updating</param>
    /// <param name="transferType">Transfer Type - Either SyncUp or SyncDown</param>
    /// <param name="transferSize">Approximate number of bytes to transfer.  Graph data only.</param>
    /// <param name="message">Accompanying message to be emailed to the recipient</param>
    /// <param name="updateAccess">Update any file being synchronized?</param>
    public void Create(string projectUserToken, TransferTypes transferType, long transferSize, string message, bool updateAccess)
    {
        try
        {
            // Unlike the readers, errors go back to the caller; the catch only rethrows.
            dataAccessor.Execute(GetTransferSchedule(projectUserToken, transferType, transferSize, message, updateAccess), "");
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Schedule a Transfer on the SQLite Database asynchronously
    /// </summary>
    /// <param name="projectUserToken">Project that the user is updating</param>
    /// <param name="transferType">Transfer Type - Either SyncUp or SyncDown</param>
    /// <param name="transferSize">Approximate number of bytes to transfer.  Graph data only.</param>
    /// <param name="message">Accompanying message to be emailed to the recipient</param>
    /// <param name="updateAccess">Update any file being synchronized?</param>
    public async Task CreateAsync(string projectUserToken, TransferTypes transferType, long transferSize, string message, bool updateAccess)
    {
        try
        {
            await dataAccessor.ExecuteAsync(GetTransferSchedule(projectUserToken, transferType, transferSize, message, updateAccess), "");
        }
        catch
        {
            throw;
        }
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Insert a Transfer into the SQLite Database
    /// </summary>
    /// <param name="projectUserToken">Project that the user is updating</param>
    /// <param name="transferType">Transfer Type - Either SyncUp or SyncDown</param>
    /// <param name="transferSize">Approximate number of bytes to transfer.  Graph data only.</param>
    /// <param name="message">Accompanying message to be emailed to the recipient</param>
    private List<DataRequest> GetTransferSchedule(string projectUserToken, TransferTypes transferType, long transferSize, string message, bool updateAccess)
    {
        // INSERT…SELECT inserts nothing when no project has the token, and no error is raised. It
        // inserts one row per matching project. TransferToken starts empty.
        string _insertTransferSQL = @"
                INSERT INTO zp_Sync_Projects (ProjectID, ClientToken, TransferToken, TransferType, TransferSize, TransferStatus, ServerTransferStatus, EmailMessage, UpdateAccess, CreateDate, ModifyDate) 
                SELECT
                    ProjectID,
                    $clientToken,
                    '',
                    $transferType,
                    $transferSize,
                    'ServerHandshake',
                    'REQUESTED',
                    $emailMessage,
                    $updateAccess,
                    $syncTime,
                    $syncTime
                FROM
                    zp_Projects
                WHERE
                    ProjectUserToken = $projectUserToken
                ;";

        List<DataParameter> dataParameters =
            [
                new DataParameter
                {
                    // The token is upper-cased, so a match needs tokens stored in upper case.
                    Key = "$projectUserToken", Value = projectUserToken.ToUpper()
                },
                new DataParameter
                {
                    Key = "$clientToken", Value = Guid.NewGuid().ToString().ToUpper()
                },
                new DataParameter
                {
                    Key = "$transferType", Value = (transferType == TransferTypes.Upload ? "SYNCUP" : "SYNCDOWN")
                },
                new DataParameter
                {
                    Key = "$transferSize", Value = transferSize.ToString()
                },
                new DataParameter
                {
                    Key = "$syncTime", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")
                },
                new DataParameter
                {
                    Key = "$emailMessage", Value = string.IsNullOrEmpty(message) ? "" : message
                },
                new DataParameter
                {
                    Key = "$updateAccess", Value = (updateAccess ? "1" : "0")
                }
            ];

        // Wrapped in a list because Execute takes a batch of requests; this batch is a single
        // insert.
        List<DataRequest> rv =
            [
                new DataRequest(_insertTransferSQL, dataParameters, null)
            ];

        return rv;
    }

    #endregion Private Methods
}
