/*
 * Turns a batch of login records from the realtime stream into database updates and change
 * notifications. Process reads a 16-bit count, then that many pipe-separated strings. Each
 * well-formed record either signals a logout or yields one UPDATE of zp_Logins keyed by its login
 * token, and in both cases subscribers of the realtime event are notified synchronously on the
 * calling thread. The built requests are only returned, not run, so the caller decides when they
 * execute. Any failure is logged and rethrown, and no partial list is returned.
 */
using LorraLix.Logging;
using GalroRel.Models;

namespace GalroRel.RealtimeSync;

internal class ExternalDataItemProcessor_Logins : IExternalDataItemProcessor
{
    #region Properties
    private readonly ILogger logger;

    /// <summary>
    /// Serializes adding and removing handlers on the event below; raising the event does not take
    /// this lock.
    /// </summary>
    private readonly object _objectLock;
    #endregion

    #region Constructors
    public ExternalDataItemProcessor_Logins(ILogger _logger)
    {
        this.logger = _logger;

        this._objectLock = new object();
    }
    #endregion

    #region IExternalDataItemProcessor properties
    private event EventHandler? RealtimeDataEvent;
    /// <summary>
    /// Implemented explicitly, so handlers can only be attached through an
    /// IExternalDataItemProcessor reference, while the class raises the private field directly.
    /// </summary>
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
    /// <summary>
    /// There are no inner sources to subscribe to, so setup and disposal have nothing to do.
    /// </summary>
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
            #region Create
            List<LorraLix.DataAccess.DataRequest> requests = new List<LorraLix.DataAccess.DataRequest>();

            // The count is read first and bounds the loop, so at most 65535 records are read; the
            // reader must be positioned at the start of this section.
            ushort count = reader.ReadUInt16();
            string query = @"
                    UPDATE
                        zp_Logins
                    SET
                        Subscription = $subscription,
                        Storage = $storage,
                        StorageUsed = $storageUsed,
                        FirstUploadComplete = $firstUploadComplete,
                        ModifyDate = $modifyDate,
                        UserModified = 0
                    WHERE
                        LoginToken = $loginToken
                    ;";
            for (int _index = 0; _index < count; ++_index)
            {
                // Every record string is read even when it is then skipped, which keeps the reader
                // aligned for whatever follows this section. Example: 'tok|Pro|100|40|1' gives
                // token 'tok', subscription 'Pro', storage '100', storage used '40' and
                // first-upload flag '1'.
                string[] data = reader.ReadString().Split('|');
                // Records with fewer than five fields are ignored, with no request and no event;
                // fields past the fifth are ignored too.
                if (data.Length >= 5)
                {
                    // A token of -1 means logout: only the event is raised, and no database row
                    // changes.
                    if (data[0] == "-1")
                    {
                        RealtimeDataEventArgs e = new RealtimeDataEventArgs();
                        e.RealtimeData.Add("Logout", "1");
                        RealtimeDataEvent?.Invoke(this, e);
                    }
                    else
                    {
                        // ModifyDate takes the current UTC time as text with millisecond
                        // precision; all values are passed as parameters, not spliced into the
                        // query.
                        var parameters = new List<LorraLix.DataAccess.DataParameter>(6)
                        {
                            new LorraLix.DataAccess.DataParameter {Key = "$loginToken", Value = data[0]},
                            new LorraLix.DataAccess.DataParameter {Key = "$subscription", Value = data[1]},
                            new LorraLix.DataAccess.DataParameter {Key = "$storage", Value = data[2]},
                            new LorraLix.DataAccess.DataParameter {Key = "$storageUsed", Value = data[3]},
                            new LorraLix.DataAccess.DataParameter {Key = "$firstUploadComplete", Value = data[4]},
                            new LorraLix.DataAccess.DataParameter {Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff")},
                        };

                        requests.Add(new LorraLix.DataAccess.DataRequest(query, parameters));

                        // Raised before the returned update has run, so handlers see the new
                        // values ahead of the database. A handler that throws aborts the whole
                        // batch through the catch below.
                        RealtimeDataEventArgs e = new RealtimeDataEventArgs();
                        e.RealtimeData.Add("Subscription", data[1]);
                        e.RealtimeData.Add("Storage", data[2]);
                        e.RealtimeData.Add("StorageUsed", data[3]);
                        e.RealtimeData.Add("FirstUploadComplete", data[4]);
                        RealtimeDataEvent?.Invoke(this, e);
                    }
                }
            }
            #endregion

            return requests;
        }
        catch
        {
            // Logging failures are swallowed so that the rethrow below carries the original
            // exception.
            try
            {
                this.logger.Log("Error: Realtime data. Unable to process external logins.");
            }
            catch { }

            throw;
        }
    }
    #endregion
}
