/*
 * Builds parameterised database requests from a binary stream of pack users. Process reads a
 * 16-bit count and then, per user, a name and a token that must parse as a GUID. It then reads a
 * merge-manager string, a 16-bit access type and a status. For each user it appends an insert
 * followed by an update, both matched by pack token, project user token and user token. The insert
 * adds a row to every pack row with that token in the project that lacks the user, not only the
 * newest one. Failures are logged and rethrown, and no partial list is returned.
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
    /// <summary>
    /// Reads a pack's users and requests an insert-if-missing and an update for each, keyed by pack
    /// token and user token.
    /// </summary>
    internal class ExternalDataItemBravoVanProcessor_Users : IExternalDataItemBravoVanProcessor
    {

        // Private Variables
        private ILogger _logger;


        // Constructor
        public ExternalDataItemBravoVanProcessor_Users(ILogger _logger)
        {
            // The logger is used only in the catch block of Process, where any exception the call
            // throws is swallowed.
            this._logger = _logger;
        }


        // Public Methods
        public List<DataRequest> Process(string projectUserToken, string bravoVanToken, BinaryReader reader)
        {
            // Reading, the GUID check and request building share this try. A truncated stream, a
            // bad length prefix or an invalid token all end in the same log-and-rethrow path.
            try
            {
                // Variables
                List<DataRequest> itemRequests;


                // Process data items
                itemRequests = new List<DataRequest>();
                // At most 65535 users per pack; zero users yields an empty list.
                ushort itemCount = reader.ReadUInt16();
                // Each user yields an insert then an update, so n users give 2n requests. The two
                // requests read UtcNow separately, so their modify dates can differ by
                // milliseconds. When they run in list order, the update's date is the one left on
                // the row.
                for (int f = 0; f < itemCount; f++)
                {
                    // Variables
                    string userName;
                    // The user token identifies a user within a pack row. If the pack token
                    // matches two pack rows in the project, a new user gets one inserted row per
                    // pack row, and the update then rewrites both.
                    string userToken;
                    // Merge-manager is read as free text and bound without parsing.
                    string userMergeManager;
                    // Access type is the only non-string field on the wire. It consumes exactly
                    // two bytes, read little-endian by BinaryReader.
                    ushort userAccessType;
                    // Status is unchecked text as well.
                    string userStatus;


                    // Parse values
                    userName = reader.ReadString();
                    // The parsed GUID is discarded. The original text, with its casing and any
                    // braces, is what the requests bind and compare.
                    userToken = reader.ReadString();


                    // Ensure format of guid
                    if (Guid.TryParse(userToken, out _) == false)
                    {
                        // The token is checked before the remaining fields are read, so an invalid
                        // value stops the record partway through.
                        throw new FormatException("userToken");
                    }


                    // Parse remaining values
                    userMergeManager = reader.ReadString();
                    // Access type is a 16 bit unsigned value on the wire and is stored as its
                    // decimal text, for example 3 becomes "3".
                    userAccessType = reader.ReadUInt16();
                    // Status is the last field of a user record, and the next record's name begins
                    // immediately after it.
                    userStatus = reader.ReadString();


                    // Created/updated bravoVan item
                    itemRequests.Add(new DataRequest("" +
                        "INSERT INTO zp_Projects_BravoVans_Users (BravoVanID, UserToken, Name, IsMergeManager, AccessType, Status, CreateDate, ModifyDate)\r\n" +
                        "SELECT\r\n" +
                        "    packs.BravoVanID,\r\n" +
                        "    $userToken,\r\n" +
                        "    $userName,\r\n" +
                        "    $mergeManager,\r\n" +
                        "    $accessType,\r\n" +
                        "    $userStatus,\r\n" +
                        "    $modifyDate,\r\n" +
                        "    $modifyDate\r\n" +
                        "FROM\r\n" +
                        "    zp_Projects_BravoVans AS packs\r\n" +
                        "    INNER JOIN zp_Projects AS projects\r\n" +
                        "        ON projects.ProjectID = packs.ProjectID\r\n" +
                        "WHERE\r\n" +
                        "    packs.BravoVantoken = $bravoVanToken\r\n" +
                        "    AND projects.ProjectUserToken = $projectUserToken\r\n" +
                        "    AND NOT EXISTS\r\n" +
                        "        (\r\n" +
                        "            SELECT\r\n" +
                        "                1\r\n" +
                        "            FROM\r\n" +
                        "                zp_Projects_BravoVans_Users AS users\r\n" +
                        "            WHERE\r\n" +
                        "                users.BravoVanID = packs.BravoVanID\r\n" +
                        "                AND users.UserToken = $userToken\r\n" +
                        "        )\r\n" +
                        ";",
                        new List<DataParameter>()
                        {
                            new DataParameter() { Key = "$bravoVanToken", Value = bravoVanToken },
                            new DataParameter() { Key = "$projectUserToken", Value = projectUserToken },
                            new DataParameter() { Key = "$userToken", Value = userToken },
                            new DataParameter() { Key = "$userName", Value = userName },
                            new DataParameter() { Key = "$mergeManager", Value = userMergeManager },
                            new DataParameter() { Key = "$accessType", Value = "" + userAccessType },
                            new DataParameter() { Key = "$userStatus", Value = userStatus },
                            new DataParameter() { Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") }
                        },
                        null
                    ));
                    // The update follows the insert, so both new and existing users end with the
                    // received values and a new modify date.
                    itemRequests.Add(new DataRequest("" +
                        "UPDATE\r\n" +
                        "    zp_Projects_BravoVans_Users\r\n" +
                        "SET\r\n" +
                        "    Name = $userName,\r\n" +
                        "    IsMergeManager = $mergeManager,\r\n" +
                        "    AccessType = $accessType,\r\n" +
                        "    Status = $userStatus,\r\n" +
                        "    ModifyDate = $modifyDate\r\n" +
                        "WHERE\r\n" +
                        "    BravoVanUserID IN\r\n" +
                        "        (\r\n" +
                        "            SELECT\r\n" +
                        "                users.BravoVanUserID\r\n" +
                        "            FROM\r\n" +
                        "                zp_Projects_BravoVans_Users AS users\r\n" +
                        "                INNER JOIN zp_Projects_BravoVans AS packs\r\n" +
                        "                    ON users.BravoVanID = packs.BravoVanID\r\n" +
                        "                INNER JOIN zp_Projects AS projects\r\n" +
                        "                    ON projects.ProjectID = packs.ProjectID\r\n" +
                        "            WHERE\r\n" +
                        "                packs.BravoVanToken = $bravoVanToken\r\n" +
                        "                AND projects.ProjectUserToken = $projectUserToken\r\n" +
                        "                AND users.UserToken = $userToken\r\n" +
                        "        )\r\n" +
                        ";",
                        new List<DataParameter>()
                        {
                            new DataParameter() { Key = "$bravoVanToken", Value = bravoVanToken },
                            new DataParameter() { Key = "$projectUserToken", Value = projectUserToken },
                            new DataParameter() { Key = "$userToken", Value = userToken },
                            new DataParameter() { Key = "$userName", Value = userName },
                            new DataParameter() { Key = "$mergeManager", Value = userMergeManager },
                            new DataParameter() { Key = "$accessType", Value = "" + userAccessType },
                            new DataParameter() { Key = "$userStatus", Value = userStatus },
                            new DataParameter() { Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") }
                        },
                        null
                    ));
                }


                // Return
                return itemRequests;
            }
            catch
            {
                // A logger failure is swallowed so the original exception is rethrown unchanged.
                try { _logger.Log("Error: Realtime data. Unable to process external project Bravovan users."); } catch { }
                // A bare throw keeps the original exception and its stack trace. The requests
                // built for earlier users are discarded with the list.
                throw;
            }
        }

    }
}
