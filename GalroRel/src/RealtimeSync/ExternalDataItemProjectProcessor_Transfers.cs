/*
 * Reads a batch of sync-down entries and, for each, builds one update of the project's
 * SyncDownAvailable and RequireSyncDown columns. It also raises the realtime event with the
 * available amount. Every request shares the same query text and gets its own parameter list. When
 * the requests run in order, the last entry's values are the ones left in the row. This is the
 * only processor shown that raises its event, and it does so while reading the stream, before any
 * request runs.
 */
using System;
using System.Collections.Generic;
using System.IO;

using LorraLix.DataAccess;
using LorraLix.Logging;

using GalroRel.Models;


namespace GalroRel.RealtimeSync
{
    internal class ExternalDataItemProjectProcessor_Transfers : IExternalDataItemProjectProcessor
    {
        ILogger logger;

        private readonly object _objectRealtimeLock;

        event EventHandler? RealtimeDataEvent;
        event EventHandler? IExternalDataItemProjectProcessor.RealtimeDataEvent
        {
            add { lock (_objectRealtimeLock) { RealtimeDataEvent += value; } }
            remove { lock (_objectRealtimeLock) { RealtimeDataEvent -= value; } }
        }


        public ExternalDataItemProjectProcessor_Transfers(ILogger _logger)
        {
            logger = _logger;
            _objectRealtimeLock = new object();
        }




        public List<DataRequest> Process(string projectUserToken, string externalToken, BinaryReader reader)
        {
            try
            {
                var list = new List<DataRequest>();

                var count = reader.ReadUInt16();


                // Built once outside the loop because only the parameters change between entries.
                var queryText = $@"
                    UPDATE
                        zp_Projects
                    SET
                        SyncDownAvailable = $syncAvailable,
                        RequireSyncDown = $syncRequired
                    WHERE
                        ProjectUserToken = $projectUserToken
                    ;";

                for (int i = 0; i < count; i++)
                {
                    // Each entry is an 8-byte double followed by a one-byte boolean, read in that
                    // order.
                    var available = reader.ReadDouble();
                    var required = reader.ReadBoolean();


                    // The invariant culture keeps the decimal point as "." whatever the machine's
                    // culture, so 1234.5 becomes "1234.5". The boolean is stored as "1" or "0".
                    var parameterList = new List<DataParameter>()
                        {
                            new DataParameter () { Key = "$projectUserToken", Value = projectUserToken },
                            new DataParameter () { Key = "$syncAvailable", Value = available.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                            new DataParameter () { Key = "$syncRequired", Value = (required.ToString() == "True") ? "1" : "0" },
                        };

                    list.Add(new DataRequest(queryText, parameterList, null));


                    // The cast to long drops the fraction, so 1234.9 is reported as 1234. The ?.
                    // operator reads the delegate once, which means a handler removed concurrently
                    // does not cause a null reference.
                    var eventArgs = new UploadDownloadEventArgs(projectUserToken, null, (long)available);
                    RealtimeDataEvent?.Invoke(this, eventArgs);
                }


                return list;
            }
            catch
            {
                // A logging failure is swallowed, so the rethrow keeps the original exception.
                try { logger.Log("Error: Realtime data. Unable to process external project transfers."); } catch { }
                throw;
            }
        }
    }
}
