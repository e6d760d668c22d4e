/*
 * Reads a count-prefixed list of transfer usage records and builds two SQL requests per record
 * against zp_Projects_Users_Usage. Each record names a share by external token. The insert adds a
 * usage row for every zp_Projects_Users row with that token unless one already has the same
 * transfer date, and the update then sets the status on rows matching that token and date.
 * Matching uses the external token alone and is not narrowed to the project. Failures are logged
 * and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZenvoLix;
using LorraLix.DataAccess;
using LorraLix.Logging;
using GalroRel.Models;

namespace GalroRel.RealtimeSync
{
    internal class ExternalDataItemProjectProcessor_UsersUsage : IExternalDataItemProjectProcessor
    {

        // Private Variables
        private ILogger _logger;
        /// <summary>
        /// Guards subscribe and unsubscribe on RealtimeDataEvent.
        /// </summary>
        private readonly object _objectRealtimeLock;


        // Events
        private event EventHandler RealtimeDataEvent;
        event EventHandler IExternalDataItemProjectProcessor.RealtimeDataEvent
        {
            add { lock (_objectRealtimeLock) { RealtimeDataEvent += value; } }
            remove { lock (_objectRealtimeLock) { RealtimeDataEvent -= value; } }
        }


        // Constructor
        public ExternalDataItemProjectProcessor_UsersUsage(ILogger _logger)
        {
            this._logger = _logger;
            _objectRealtimeLock = new object();
        }


        // Public Methods
        public List<DataRequest> Process(string projectUserToken, string externalToken, BinaryReader reader)
        {
            // Parsing and request building share one try, so a truncated stream ends in the same
            // log-and-rethrow path.
            try
            {
                // Variables
                List<DataRequest> itemRequests;


                // Process data items
                itemRequests = new List<DataRequest>();
                // Two-byte unsigned count. Each record adds exactly two requests, so 10 records
                // give 20, and zero gives an empty list.
                ushort itemCount = reader.ReadUInt16();
                for (int f = 0; f < itemCount; f++)
                {
                    // Variables
                    string externalTokenItem;
                    string transferType;
                    string transferStatus;
                    string transferDate;


                    // Parse data values
                    externalTokenItem = (reader.ReadString()).ToUpper();
                    // Type, status and date follow the token in this fixed order. The token was
                    // upper-cased just above, so it compares equal to the ExternalToken values the
                    // users processor stores upper-cased.
                    transferType = reader.ReadString();
                    transferStatus = reader.ReadString();
                    transferDate = reader.ReadString();


                    // Ensure format of sqlite date
                    if (DateTime.TryParse(transferDate, out DateTime transferParsed) == true)
                    {
                        // Parseable dates, read with the current culture's rules, are rewritten as
                        // yyyy-MM-dd HH:mm:ss.fff, so the same moment sent in another format still
                        // matches the TransferDate text both requests compare. A value without
                        // milliseconds ends in .000, and unparseable text is kept and compared as
                        // received.
                        transferDate = transferParsed.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    }


                    // Project user usage
                    itemRequests.Add(new DataRequest("" +
                        "INSERT INTO zp_Projects_Users_Usage (ProjectUserID, TransferType, TransferStatus, TransferDate)\r\n" +
                        "SELECT\r\n" +
                        "    users.ProjectUserID,\r\n" +
                        "    $transferType,\r\n" +
                        "    $transferStatus,\r\n" +
                        "    $transferDate\r\n" +
                        "FROM\r\n" +
                        "    zp_Projects_Users AS users\r\n" +
                        "WHERE\r\n" +
                        "    users.ExternalToken = $externalToken\r\n" +
                        "    AND NOT EXISTS\r\n" +
                        "        (\r\n" +
                        "            SELECT\r\n" +
                        "                1\r\n" +
                        "            FROM\r\n" +
                        "                zp_Projects_Users_Usage AS usage\r\n" +
                        "            WHERE\r\n" +
                        "                usage.ProjectUserID = users.ProjectUserID\r\n" +
                        "                AND usage.TransferDate = $transferDate\r\n" +
                        "        )\r\n" +
                        ";",
                        new List<DataParameter>()
                        {
                            new DataParameter() { Key = "$externalToken", Value = externalTokenItem },
                            new DataParameter() { Key = "$transferType", Value = transferType },
                            new DataParameter() { Key = "$transferStatus", Value = transferStatus },
                            new DataParameter() { Key = "$transferDate", Value = transferDate }
                        },
                        null
                    ));
                    // Listed after the insert, so when the list is run in order, a newly inserted
                    // row and an existing row for the same token and date both end with this
                    // status. TransferType is not updated, so a row keeps the type it was first
                    // inserted with.
                    itemRequests.Add(new DataRequest("" +
                        "UPDATE\r\n" +
                        "    zp_Projects_Users_Usage\r\n" +
                        "SET\r\n" +
                        "    TransferStatus = $transferStatus\r\n" +
                        "WHERE\r\n" +
                        "    ProjectUserUsageID IN\r\n" +
                        "        (\r\n" +
                        "            SELECT\r\n" +
                        "                usage.ProjectUserUsageID\r\n" +
                        "            FROM\r\n" +
                        "                zp_Projects_Users AS users\r\n" +
                        "                INNER JOIN zp_Projects_Users_Usage AS usage\r\n" +
                        "                    ON usage.ProjectUserID = users.ProjectUserID\r\n" +
                        "            WHERE\r\n" +
                        "                users.ExternalToken = $externalToken\r\n" +
                        "                ANd usage.TransferDate = $transferDate\r\n" +
                        "        )\r\n" +
                        ";",
                        new List<DataParameter>()
                        {
                            new DataParameter() { Key = "$externalToken", Value = externalTokenItem },
                            new DataParameter() { Key = "$transferType", Value = transferType },
                            new DataParameter() { Key = "$transferStatus", Value = transferStatus },
                            new DataParameter() { Key = "$transferDate", Value = transferDate }
                        },
                        null
                    ));
                }


                // Return
                return itemRequests;
            }
            catch
            {
                // The logger call has its own try so it cannot replace the original exception,
                // which is rethrown with its stack trace.
                try { _logger.Log("Error: Realtime data. Unable to process external project user usage."); } catch { }
                throw;
            }
        }

    }
}
