/*
 * Reads a batch of project history records and turns each into two SQL requests for the caller to
 * run in order. The first inserts the record for the project matching the user token, unless a row
 * with the same HistoryToken already exists. The second sets the status on every row carrying that
 * token. Together they act as an upsert: a new token is inserted with its status, and a known
 * token only has its status refreshed. Both date strings are passed through exactly as received.
 * Handlers are kept under a lock but never raised here, and failures are logged and rethrown.
 */
using System;
using System.Collections.Generic;

using LorraLix.DataAccess;
using System.IO;
using LorraLix.Logging;


namespace GalroRel.RealtimeSync
{
    internal class ExternalDataItemProjectProcessor_History : IExternalDataItemProjectProcessor
    {
        ILogger logger;

        private readonly object _objectRealtimeLock;

        event EventHandler? RealtimeDataEvent;
        event EventHandler? IExternalDataItemProjectProcessor.RealtimeDataEvent
        {
            add { lock (_objectRealtimeLock) { RealtimeDataEvent += value; } }
            remove { lock (_objectRealtimeLock) { RealtimeDataEvent -= value; } }
        }


        public ExternalDataItemProjectProcessor_History(ILogger _logger)
        {
            logger = _logger;
            _objectRealtimeLock = new object();
        }




        public List<DataRequest> Process(string projectUserToken, string externalToken, BinaryReader reader)
        {
            try
            {
                var list = new List<DataRequest>();

                // Zero yields an empty list. The largest possible count is 65535.
                var count = reader.ReadUInt16();

                for (int i = 0; i < count; i++)
                {
                    // Each entry is four strings read in this order: scheduled date, history date,
                    // token and status. Changing the order would misalign the stream.
                    var scheduleDate = reader.ReadString();
                    var historyDate = reader.ReadString();
                    var historyToken = reader.ReadString();
                    var statusTrans = reader.ReadString();


                    // FolderPath is built in SQL from the project's local root, the platform
                    // separator and the history token. For example, root "/data/p1" on Linux with
                    // token "abc" gives "/data/p1/abc". The NOT EXISTS check looks for the token
                    // across the whole table, not only under this project.
                    var queryText = $@"
                        INSERT INTO zp_Projects_History (HistoryToken, HistoryProjectID, ScheduledDate, HistoryDate, Status, FolderPath)
                        SELECT
                            $historyToken,
                            project.ProjectID,
                            $scheduledDate,
                            $historyDate,
                            $status,
                            project.LocalRootFolder || '{Path.DirectorySeparatorChar}' || $historyToken
                        FROM
                            zp_Projects AS project
                        WHERE
                            project.ProjectUserToken = $projectUserToken
                            AND NOT EXISTS
                                (
                                    SELECT
                                        1
                                    FROM
                                        zp_Projects_History AS projHistory
                                    WHERE
                                        projHistory.HistoryToken = $historyToken
                                )
                        ;";

                    var parameterList = new List<DataParameter>()
                        {
                            new DataParameter () { Key = "$projectUserToken", Value = projectUserToken },
                            new DataParameter () { Key = "$historyToken", Value = historyToken },
                            new DataParameter () { Key = "$scheduledDate", Value = scheduleDate },
                            new DataParameter () { Key = "$historyDate", Value = historyDate },
                            new DataParameter () { Key = "$status", Value = statusTrans },
                        };

                    // Must come before the update, so that a brand-new token already has a row to
                    // update.
                    list.Add(new DataRequest(queryText, parameterList, null));


                    // Matches rows by HistoryToken alone, with no project condition. When the
                    // insert added the row, this rewrites the same status.
                    queryText = $@"
                        UPDATE
                            zp_Projects_History
                        SET 
                            Status = $status
                        WHERE
                            HistoryToken = $historyToken
                        ;";

                    // A fresh list holding only the two keys this statement uses. The list added
                    // above stays with its own request.
                    parameterList = new List<DataParameter>()
                        {
                            new DataParameter () { Key = "$historyToken", Value = historyToken },
                            new DataParameter () { Key = "$status", Value = statusTrans },
                        };

                    list.Add(new DataRequest(queryText, parameterList, null));
                }


                return list;
            }
            catch
            {
                // Logging errors are swallowed, so the rethrow carries the original failure.
                try { logger.Log("Error: Realtime data. Unable to process external project history."); } catch { }
                throw;
            }
        }
    }
}
