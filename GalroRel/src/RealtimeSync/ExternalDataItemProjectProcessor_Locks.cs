/*
 * Reads a batch of lock entries and turns each into two SQL requests that share one parameter
 * list: an insert when the lock is absent, then an update. Both are keyed by the project matching
 * the user token and by the lock path, which is stored in the Value column. Run in order, they act
 * as an upsert, so a repeated path refreshes the existing row instead of duplicating it. The user
 * columns are written as 0, and the timestamp is taken once per entry. Handlers are kept under a
 * lock but never raised here, and failures are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;

using LorraLix.DataAccess;
using LorraLix.Logging;


namespace GalroRel.RealtimeSync
{
    internal class ExternalDataItemProjectProcessor_Locks : IExternalDataItemProjectProcessor
    {
        ILogger logger;

        private readonly object _objectRealtimeLock;

        event EventHandler? RealtimeDataEvent;
        event EventHandler? IExternalDataItemProjectProcessor.RealtimeDataEvent
        {
            add { lock (_objectRealtimeLock) { RealtimeDataEvent += value; } }
            remove { lock (_objectRealtimeLock) { RealtimeDataEvent -= value; } }
        }


        public ExternalDataItemProjectProcessor_Locks(ILogger _logger)
        {
            logger = _logger;
            _objectRealtimeLock = new object();
        }




        public List<DataRequest> Process(string projectUserToken, string externalToken, BinaryReader reader)
        {
            try
            {
                var list = new List<DataRequest>();

                // A count of zero returns an empty list. The largest possible count is 65535.
                var count = reader.ReadUInt16();

                for (int i = 0; i < count; i++)
                {
                    var lockPath = reader.ReadString();
                    // The lock type is a 16-bit unsigned number sitting between two strings.
                    // Reading it as a string would misalign the rest of the stream.
                    var lockType = reader.ReadUInt16();
                    var lockStatus = reader.ReadString();


                    // The path goes in through $lockData. Because NOT EXISTS checks project and
                    // path, a second entry for the same path inserts nothing.
                    var queryText = $@"
                        INSERT INTO zp_Projects_Locks (ProjectID, Value, LockType, Status, UserCreated, CreateDate, UserModified, ModifyDate)
                        SELECT
                            projects.ProjectID,
                            $lockData,
                            $lockType,
                            $lockStatus,
                            0,
                            $modifyDate,
                            0,
                            $modifyDate
                        FROM
                            zp_Projects AS projects
                        WHERE
                            projects.ProjectUserToken = $projectUserToken
                            AND NOT EXISTS
                                (
                                    SELECT
                                        'x'
                                    FROM
                                        zp_Projects_Locks AS locks
                                    WHERE
                                        locks.ProjectID = projects.ProjectID
                                        AND locks.Value = $lockData
                                )
                            ;";


                    // The lock type is sent as decimal text, so 2 becomes "2". $modifyDate is the
                    // current UTC time with milliseconds and fills both CreateDate and ModifyDate
                    // on insert.
                    var parameters = new List<DataParameter>()
                        {
                            new DataParameter () { Key = "$projectUserToken", Value = projectUserToken },
                            new DataParameter () { Key = "$lockData", Value = lockPath },
                            new DataParameter () { Key = "$lockType", Value = lockType.ToString() },
                            new DataParameter () { Key = "$lockStatus", Value = lockStatus },
                            new DataParameter () { Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
                        };

                    list.Add(new DataRequest(queryText, parameters, null));


                    // Refreshes the type, status and modify time on the lock with this path under
                    // the token's project. When the insert just ran, it rewrites the same values.
                    // If no project has the token, the subquery yields NULL, and the comparison
                    // then matches no row.
                    queryText = $@"
                        UPDATE
                            zp_Projects_Locks
                        SET
                            LockType = $lockType,
                            Status = $lockStatus,
                            UserModified = 0,
                            ModifyDate = $modifyDate
                        WHERE
                            ProjectID = (
                                            SELECT
                                                ProjectID
                                            FROM
                                                zp_Projects
                                            WHERE
                                                ProjectUserToken = $projectUserToken
                                        )
                            AND Value = $lockData
                        ;";

                    // Reuses the insert's parameter list. The update does not reference
                    // $projectUserToken-only extras, and every key it does use is present in that
                    // list.
                    list.Add(new DataRequest(queryText, parameters, null));
                }


                return list;
            }
            catch
            {
                try { logger.Log("Error: Realtime data. Unable to process external project locks."); } catch { }
                throw;
            }
        }
    }
}
