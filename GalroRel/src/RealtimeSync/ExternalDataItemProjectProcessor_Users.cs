/*
 * Decrypts a count-prefixed list of project share records and turns each into SQL requests on
 * zp_Projects_Users for the project whose ProjectUserToken matches. An active record inserts a row
 * keyed by project and external token when missing, then updates its details. Any other status
 * deletes the row with that token, or a pending row with no token and the same email. After every
 * record, a cleanup delete drops pending rows whose email already belongs to a row with a token,
 * and RealtimeDataEvent is raised. The shared encryption object is keyed from externalToken before
 * any field is decrypted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZenvoLix;
using LorraLix.DataAccess;
using LorraLix.Encryption;
using LorraLix.Logging;
using GalroRel.Models;

namespace GalroRel.RealtimeSync
{
    internal class ExternalDataItemProjectProcessor_Users : IExternalDataItemProjectProcessor
    {

        // Private Variables
        private IEncryption _encryption;
        /// <summary>
        /// Shared decryptor whose key is reset at the start of each Process call.
        /// </summary>
        private ILogger _logger;
        /// <summary>
        /// Lock object for subscribe and unsubscribe on RealtimeDataEvent; raising the event does
        /// not take it.
        /// </summary>
        private readonly object _objectRealtimeLock;


        // Events
        private event EventHandler RealtimeDataEvent;
        /// <summary>
        /// Exposed only through the interface. Subscribers get one ProjectUserEventArgs per record,
        /// raised while the requests are still being built, and with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        event EventHandler IExternalDataItemProjectProcessor.RealtimeDataEvent
        {
            add { lock (_objectRealtimeLock) { RealtimeDataEvent += value; } }
            remove { lock (_objectRealtimeLock) { RealtimeDataEvent -= value; } }
        }


        // Constructor
        public ExternalDataItemProjectProcessor_Users(IEncryption _encryption, ILogger _logger)
        {
            this._encryption = _encryption;
            this._logger = _logger;
            _objectRealtimeLock = new object();
        }


        // Public Methods
        public List<DataRequest> Process(string projectUserToken, string externalToken, BinaryReader reader)
        {
            // One try covers key setup, parsing and request building, so any failure, including a
            // decryption error, is logged once and rethrown.
            try
            {
                // Variables
                List<DataRequest> itemRequests;


                // Process data items
                itemRequests = new List<DataRequest>();
                // The key comes from externalToken and must be set before the first Decrypt below;
                // the same key then serves every record in this call.
                _encryption.SetEncryptionKey(externalToken);
                // Two-byte unsigned count (0 to 65535); a count of zero returns an empty list and
                // raises no events.
                ushort itemCount = reader.ReadUInt16();
                // Each record adds three requests when active (insert, update, cleanup) or two
                // when not (delete, cleanup). For example, two active records and one inactive
                // record give 3 + 3 + 2 = 8 requests and three events. The cleanup is not limited
                // to this record's email; each time it runs, it clears every pending duplicate in
                // the project.
                for (int f = 0; f < itemCount; f++)
                {
                    // Variables
                    string shareExternalToken;
                    string shareName;
                    string shareEmail;
                    int shareType;
                    bool requestActive;
                    string shareDeviceName;
                    string shareDate;


                    // Parse data string
                    shareExternalToken = (reader.ReadString()).ToUpper();
                    // Field order is fixed by the sender. First comes the token, upper-cased on
                    // the line above so SQL comparisons see one form ("ab" becomes "AB"). Then
                    // come the encrypted name and email, a four-byte type, a status string, the
                    // encrypted device name and a plain date string.
                    shareName = _encryption.Decrypt(reader.ReadString());
                    shareEmail = _encryption.Decrypt(reader.ReadString());
                    // The share type is bound to SQL as its decimal text, so 2 becomes "2".
                    shareType = reader.ReadInt32();
                    // Only the exact string "Active" counts as active. Any other value, including
                    // "active", takes the delete branch, which removes the row with this token and
                    // also any pending row (null ExternalToken) with the same email.
                    requestActive = reader.ReadString() == "Active";
                    shareDeviceName = _encryption.Decrypt(reader.ReadString());
                    // The date is kept as received text, with no parsing or reformatting, and only
                    // the insert writes it.
                    shareDate = reader.ReadString();


                    // Process requests
                    if (requestActive == true)
                    {
                        // Created/updated project user item
                        itemRequests.Add(new DataRequest("" +
                            "INSERT INTO zp_Projects_Users (ProjectID, ExternalToken, Name, Email, DeviceName, ShareType, ShareDate)\r\n" +
                            "SELECT\r\n" +
                            "    project.ProjectID,\r\n" +
                            "    $externalToken,\r\n" +
                            "    $name,\r\n" +
                            "    $email,\r\n" +
                            "    $deviceName,\r\n" +
                            "    $shareType,\r\n" +
                            "    $shareDate\r\n" +
                            "FROM\r\n" +
                            "    zp_Projects AS project\r\n" +
                            "WHERE\r\n" +
                            "    project.ProjectUserToken = $projectUserToken\r\n" +
                            "    AND NOT EXISTS\r\n" +
                            "        (\r\n" +
                            "            SELECT\r\n" +
                            "                1\r\n" +
                            "            FROM\r\n" +
                            "                zp_Projects_Users AS users\r\n" +
                            "            WHERE\r\n" +
                            "                users.ProjectID = project.ProjectID\r\n" +
                            "                AND users.ExternalToken = $externalToken\r\n" +
                            "        )\r\n" +
                            ";",
                            new List<DataParameter>()
                            {
                                new DataParameter() { Key = "$projectUserToken", Value = projectUserToken },
                                new DataParameter() { Key = "$externalToken", Value = shareExternalToken },
                                new DataParameter() { Key = "$name", Value = shareName },
                                new DataParameter() { Key = "$email", Value = shareEmail },
                                new DataParameter() { Key = "$shareType", Value = "" + shareType },
                                new DataParameter() { Key = "$deviceName", Value = shareDeviceName },
                                new DataParameter() { Key = "$shareDate", Value = shareDate }
                            },
                            null
                        ));
                        // Together with the insert above, this acts as an upsert: the insert adds
                        // the row only when the project has none with this token, and this update
                        // then refreshes name, email, device name and share type on new and
                        // existing rows alike. ShareDate is not in the SET list, so an existing
                        // row keeps the date it was first stored with.
                        itemRequests.Add(new DataRequest("" +
                            "UPDATE\r\n" +
                            "    zp_Projects_Users\r\n" +
                            "SET\r\n" +
                            "    Name = $name,\r\n" +
                            "    Email = $email,\r\n" +
                            "    DeviceName = $deviceName,\r\n" +
                            "    ShareType = $shareType\r\n" +
                            "WHERE\r\n" +
                            "    ProjectID IN\r\n" +
                            "        (\r\n" +
                            "            SELECT\r\n" +
                            "                ProjectID\r\n" +
                            "            FROM\r\n" +
                            "                zp_Projects\r\n" +
                            "            WHERE\r\n" +
                            "                ProjectUserToken = $projectUserToken\r\n" +
                            "        )\r\n" +
                            "    AND ExternalToken = $externalToken\r\n" +
                            ";",
                            new List<DataParameter>()
                            {
                                new DataParameter() { Key = "$projectUserToken", Value = projectUserToken },
                                new DataParameter() { Key = "$externalToken", Value = shareExternalToken },
                                new DataParameter() { Key = "$name", Value = shareName },
                                new DataParameter() { Key = "$email", Value = shareEmail },
                                new DataParameter() { Key = "$shareType", Value = "" + shareType },
                                new DataParameter() { Key = "$deviceName", Value = shareDeviceName },
                                new DataParameter() { Key = "$shareDate", Value = shareDate }
                            },
                            null
                        ));
                    }
                    else
                    {
                        // Removed project user item
                        itemRequests.Add(new DataRequest("" +
                            "DELETE\r\n" +
                            "FROM\r\n" +
                            "    zp_Projects_Users\r\n" +
                            "WHERE\r\n" +
                            "    ProjectID IN\r\n" +
                            "        (\r\n" +
                            "            SELECT\r\n" +
                            "                ProjectID\r\n" +
                            "            FROM\r\n" +
                            "                zp_Projects\r\n" +
                            "            WHERE\r\n" +
                            "                ProjectUserToken = $projectUserToken\r\n" +
                            "        )\r\n" +
                            "    AND\r\n" +
                            "        (\r\n" +
                            "            ExternalToken = $externalToken\r\n" +
                            "            OR\r\n" +
                            "            (\r\n" +
                            "                Email = $email\r\n" +
                            "                AND\r\n" +
                            "                ExternalToken IS NULL\r\n" +
                            "            )\r\n" +
                            "        )\r\n" +
                            ";",
                            new List<DataParameter>()
                            {
                                new DataParameter() { Key = "$externalToken", Value = shareExternalToken },
                                new DataParameter() { Key = "$projectUserToken", Value = projectUserToken },
                                new DataParameter() { Key = "$email", Value = shareEmail }
                            },
                            null
                        ));
                    }


                    // Removed pending users (duplicates) with an active created email
                    itemRequests.Add(new DataRequest("" +
                        "DELETE\r\n" +
                        "FROM\r\n" +
                        "    zp_Projects_Users\r\n" +
                        "WHERE\r\n" +
                        "    ProjectUserID IN\r\n" +
                        "        (\r\n" +
                        "            SELECT\r\n" +
                        "                pending.ProjectUserID\r\n" +
                        "            FROM\r\n" +
                        "                zp_Projects AS project\r\n" +
                        "                INNER JOIN zp_Projects_Users AS pending\r\n" +
                        "                    ON pending.ProjecTID = project.ProjectID\r\n" +
                        "                INNER JOIN zp_Projects_Users AS created\r\n" +
                        "                    ON created.ProjectID = pending.ProjectID\r\n" +
                        "                    AND created.Email = pending.Email\r\n" +
                        "            WHERE\r\n" +
                        "                project.ProjectUserToken = $projectUserToken\r\n" +
                        "                AND pending.ExternalToken IS NULL\r\n" +
                        "                AND created.ExternalToken IS NOT NULL\r\n" +
                        "        )\r\n" +
                        ";",
                        new List<DataParameter>()
                        {
                            new DataParameter() { Key = "$projectUserToken", Value = projectUserToken }
                        },
                        null
                    ));


                    // Event invoke
                    RealtimeDataEvent?.Invoke(this, new ProjectUserEventArgs(projectUserToken, shareExternalToken, shareName, shareEmail, shareDeviceName, shareType, shareDate, requestActive));
                }


                // Return
                return itemRequests;
            }
            catch
            {
                // Logged in a nested try so a logger failure cannot hide the original exception,
                // which the bare throw rethrows unchanged.
                try { _logger.Log("Error: Realtime data. Unable to process external project users."); } catch { }
                throw;
            }
        }

    }
}
