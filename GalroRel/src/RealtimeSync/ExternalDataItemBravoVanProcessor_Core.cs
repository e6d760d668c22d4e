/*
 * Reads one BravoVan record's display name, version and user token from the binary stream and
 * turns it into a single SQL request. The user token must parse as a GUID before anything is
 * built. The request inserts a zp_Projects_BravoVans row tied to the project whose
 * ProjectUserToken matches. It does so only when that project has no row with the same BravoVan
 * token, version and user token, so resending a record adds nothing while a new version adds a new
 * row. Any failure is logged and rethrown.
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
    /// Reads only the fields that follow the BravoVan token, which the caller has already taken
    /// from the stream. If no project matches projectUserToken, the INSERT ... SELECT yields no
    /// rows and nothing is written.
    /// </summary>
    internal class ExternalDataItemBravoVanProcessor_Core : IExternalDataItemBravoVanProcessor
    {

        // Private Variables
        private ILogger _logger;


        // Constructor
        public ExternalDataItemBravoVanProcessor_Core(ILogger _logger)
        {
            this._logger = _logger;
        }


        // Public Methods
        public List<DataRequest> Process(string projectUserToken, string bravoVanToken, BinaryReader reader)
        {
            // Parsing and request building share one try, so a short stream or a bad token reaches
            // the same log-and-rethrow path.
            try
            {
                // Variables
                List<DataRequest> itemRequests;
                string bravoVanDisplayName;
                string bravoVanVersion;
                string bravoVanUserToken;


                // Process data item
                itemRequests = new List<DataRequest>();


                // Parse data values
                bravoVanDisplayName = reader.ReadString();
                // The three strings must be read in this order to match the layout the sender
                // wrote; each ReadString consumes a length prefix and then the text.
                bravoVanVersion = reader.ReadString();
                bravoVanUserToken = reader.ReadString();


                // Ensure format of guid
                if (Guid.TryParse(bravoVanUserToken, out _) == false)
                {
                    // The exception carries the field name as its message; by this point all three
                    // strings have already been consumed from the reader.
                    throw new FormatException("bravoVanUserToken");
                }


                // Created/updated bravoVan item
                itemRequests.Add(new DataRequest("" +
                    "INSERT INTO zp_Projects_BravoVans (BravoVanToken, ProjectID, DisplayName, Version, UserToken, CreateDate)\r\n" +
                    "SELECT\r\n" +
                    "    $bravoVanToken,\r\n" +
                    "    ProjectID,\r\n" +
                    "    $displayName,\r\n" +
                    "    $version,\r\n" +
                    "    $userToken,\r\n" +
                    "    $modifyDate\r\n" +
                    "FROM\r\n" +
                    "    zp_Projects\r\n" +
                    "WHERE\r\n" +
                    "    ProjectUserToken = $projectUserToken\r\n" +
                    "    AND NOT EXISTS\r\n" +
                    "        (\r\n" +
                    "            SELECT\r\n" +
                    "                1\r\n" +
                    "            FROM\r\n" +
                    "                zp_Projects_BravoVans AS packs\r\n" +
                    "                INNER JOIN zp_Projects AS projects\r\n" +
                    "                    ON projects.ProjectID = packs.ProjectID\r\n" +
                    "            WHERE\r\n" +
                    "                packs.BravoVanToken = $bravoVanToken\r\n" +
                    "                AND packs.Version = $version\r\n" +
                    "                AND packs.UserToken = $userToken\r\n" +
                    "                AND projects.ProjectUserToken = $projectUserToken\r\n" +
                    "        )\r\n" +
                    ";",
                    new List<DataParameter>()
                    {
                        new DataParameter() { Key = "$bravoVanToken", Value = bravoVanToken },
                        new DataParameter() { Key = "$displayName", Value = bravoVanDisplayName },
                        new DataParameter() { Key = "$projectUserToken", Value = projectUserToken },
                        new DataParameter() { Key = "$version", Value = bravoVanVersion },
                        new DataParameter() { Key = "$userToken", Value = bravoVanUserToken },
                        new DataParameter() { Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") }
                    },
                    null
                ));


                // Return
                return itemRequests;
            }
            catch
            {
                // Logging sits in its own try so a logger failure cannot replace the original
                // exception, and the bare throw keeps that exception's stack trace.
                try { _logger.Log("Error: Realtime data. Unable to process external project Bravovan core."); } catch { }
                throw;
            }
        }

    }
}
