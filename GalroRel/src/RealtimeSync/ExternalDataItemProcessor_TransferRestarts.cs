/*
 * Turns restart commands from the realtime stream into pending restart rows for sync transfers.
 * Process reads a 16-bit count, then for each entry a sync token and a '#'-separated command
 * string. Only commands of exactly three parts beginning with RESTART produce an INSERT request.
 * The requests are returned for the caller to run. Nothing is raised on the event, and Setup and
 * Dispose do nothing. Failures are logged and rethrown.
 */
using LorraLix.Logging;

namespace GalroRel.RealtimeSync;

internal class ExternalDataItemProcessor_TransferRestarts : IExternalDataItemProcessor
{
    #region Properties
    private readonly ILogger logger;

    private readonly object _objectLock;
    #endregion

    #region Constructors
    public ExternalDataItemProcessor_TransferRestarts(ILogger _logger)
    {
        this.logger = _logger;

        this._objectLock = new object();
    }
    #endregion

    #region IExternalDataItemProcessor properties
    private event EventHandler? RealtimeDataEvent;
    event EventHandler IExternalDataItemProcessor.RealtimeDataEvent
    {
        add
        {
            lock (_objectLock)
            {
                RealtimeDataEvent += value;
            }
        }
        remove
        {
            lock (_objectLock)
            {
                RealtimeDataEvent -= value;
            }
        }
    }
    #endregion

    #region IExternalDataItemProcessor methods
    public void Setup()
    {
    }
    public void Dispose()
    {
    }
    public List<LorraLix.DataAccess.DataRequest> Process(string externalToken, BinaryReader reader)
    {
        try
        {
            List<LorraLix.DataAccess.DataRequest> requests = new List<LorraLix.DataAccess.DataRequest>();

            ushort count = reader.ReadUInt16();
            // Inserts one Pending row for each zp_Sync_Projects row whose TransferToken matches,
            // copying the two statuses and using one timestamp for both dates. The NOT EXISTS
            // check skips the insert while any Pending restart already exists for a sync with that
            // token, so when requests run in list order, a repeated token in one batch adds
            // nothing more. A token with no matching sync inserts nothing.
            string query = @"
                    INSERT INTO zp_Sync_Restarts (SyncID, RestartClientStatus, RestartServerStatus, Status, CreateDate, ModifyDate)
                    SELECT
                        SyncID,
                        $restartClientStatus,
                        $restartServerStatus,
                        'Pending',
                        $currDate,
                        $currDate
                    FROM
                        zp_Sync_Projects
                    WHERE
                        TransferToken = $transferToken
                        AND NOT EXISTS
                            (
                                SELECT
                                    1
                                FROM
                                    zp_Sync_Restarts AS Restarts
                                    INNER JOIN zp_Sync_Projects AS Syncs
                                        ON Restarts.SyncID = Syncs.SyncID
                                WHERE
                                    Syncs.TransferToken = $transferToken
                                    AND Restarts.Status = 'Pending'
                            )
                    ;";
            for (int _index = 0; _index < count; ++_index)
            {
                // Both strings are read for every entry, even ones skipped below, so the reader
                // stays aligned.
                string syncToken = reader.ReadString();
                string[] data = reader.ReadString().Split('#');
                // Example: 'RESTART#A#B' gives client status A and server status B, while
                // 'RESTART#A' or 'STOP#A#B' is skipped without error.
                if (data.Length == 3 && data[0] == "RESTART")
                {
                    var parameters = new List<LorraLix.DataAccess.DataParameter>(4)
                    {
                        new LorraLix.DataAccess.DataParameter {Key = "$transferToken", Value = syncToken},
                        new LorraLix.DataAccess.DataParameter {Key = "$restartClientStatus", Value = data[1]},
                        new LorraLix.DataAccess.DataParameter {Key = "$restartServerStatus", Value = data[2]},
                        new LorraLix.DataAccess.DataParameter {Key = "$currDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")},
                    };

                    requests.Add(new LorraLix.DataAccess.DataRequest(query, parameters));
                }
            }

            return requests;
        }
        catch
        {
            // Logging errors are swallowed so that the original exception is the one rethrown.
            try
            {
                this.logger.Log("Error: Realtime data. Unable to process transfer restarts.");
            }
            catch { }

            throw;
        }
    }
    #endregion
}
