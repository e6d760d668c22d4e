/*
 * Builds parameterised database requests from a binary stream of pack items. Process reads a
 * 16-bit count and then, for each item, seven length-prefixed strings. It checks that the added-on
 * text parses as a date and the added-by text as a GUID, then appends two requests: an insert and
 * an update. The insert runs only when no item with the same data and type exists under the pack
 * token and project, and it targets the pack row with the highest BravoVanID for that token and
 * project. The update rewrites access and status. Any failure is logged and rethrown, and no
 * partial list is returned.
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
    /// Reads a pack's items and requests an insert-if-missing and an update for each, identifying
    /// an item by its data and type within the pack token.
    /// </summary>
    internal class ExternalDataItemBravoVanProcessor_Items : IExternalDataItemBravoVanProcessor
    {

        // Private Variables
        private ILogger _logger;


        // Constructor
        public ExternalDataItemBravoVanProcessor_Items(ILogger _logger)
        {
            // The logger is used only in the catch block of Process, where any exception the call
            // throws is swallowed, including one from a null reference.
            this._logger = _logger;
        }


        // Public Methods
        public List<DataRequest> Process(string projectUserToken, string bravoVanToken, BinaryReader reader)
        {
            // All reading, validation and request building sit in one try. A truncated stream
            // (BinaryReader throws EndOfStreamException), a bad length prefix and the
            // FormatExceptions below all take the same log-and-rethrow path.
            try
            {
                // Variables
                List<DataRequest> itemRequests;


                // Process data items
                itemRequests = new List<DataRequest>();
                // At most 65535 items per pack; zero items yields an empty list.
                ushort itemCount = reader.ReadUInt16();
                // Records are read back to back with no separators or lengths of their own, so the
                // field order below must match the writer exactly, and one misread field shifts
                // every later record. Each record yields an insert and then an update, so n items
                // give 2n requests. The two requests read UtcNow separately, each formatted as UTC
                // year-month-day and 24-hour time with milliseconds.
                for (int f = 0; f < itemCount; f++)
                {
                    // Variables
                    string itemData;
                    // Extra data is written only by the insert. It is also bound to the update,
                    // but the update text never refers to it.
                    string itemExtraData;
                    // Data and type together identify an item. Suppose one message carries two
                    // records with data "A" and type "T", and the requests run in list order. The
                    // second insert then finds the first row through NOT EXISTS and is skipped,
                    // and the second update overwrites the status and access set by the first.
                    string itemType;
                    // Status is read as free text with no format check and stored as received.
                    string itemStatus;
                    // Unique access is also unchecked text.
                    string itemUniqueAccess;
                    // The added-on date must parse but is stored in its original text form, not
                    // normalised.
                    string itemAddedOn;
                    // Added-by must parse as a GUID, but the parsed value is discarded and the
                    // text is bound as read. Whatever casing or brace style the sender used is
                    // kept.
                    string itemAddedBy;


                    // Parse values
                    itemData = reader.ReadString();
                    // Each ReadString consumes a length-prefixed string in the reader's encoding.
                    // The wire order is data, extra data, type, status, unique access, added-on
                    // and then added-by, which differs from the column order of the insert.
                    itemExtraData = reader.ReadString();
                    // All of these fields are plain strings, so swapping two reads would not fail.
                    // It would store values in the wrong columns.
                    itemType = reader.ReadString();
                    itemStatus = reader.ReadString();
                    itemUniqueAccess = reader.ReadString();
                    // Added-on is checked with DateTime.TryParse using the current culture, so
                    // which texts pass depends on the culture the process runs under.
                    itemAddedOn = reader.ReadString();


                    // Ensure format of date
                    if (DateTime.TryParse(itemAddedOn, out _) == false)
                    {
                        // The date is checked before the added-by field is read, so a failure here
                        // leaves the reader positioned mid-record.
                        throw new FormatException("addedOn");
                    }


                    // Parse added by
                    itemAddedBy = reader.ReadString();


                    // Ensure format of guid
                    if (Guid.TryParse(itemAddedBy, out _) == false)
                    {
                        // A non-GUID added-by value aborts the whole message.
                        throw new FormatException("addedBy");
                    }


                    // Created/updated bravoVan item
                    itemRequests.Add(new DataRequest("" +
                        "INSERT INTO zp_Projects_BravoVans_Items (BravoVanID, ItemData, ExtraData, ItemType, UniqueAccess, AddedOn, AddedBy, Status, UserCreated, CreateDate, UserModified, ModifyDate)\r\n" +
                        "SELECT\r\n" +
                        "    BravoVanID,\r\n" +
                        "    $itemData,\r\n" +
                        "    $extraData,\r\n" +
                        "    $itemType,\r\n" +
                        "    $itemUniqueAccess,\r\n" +
                        "    $itemAddedOn,\r\n" +
                        "    $itemAddedBy,\r\n" +
                        "    $itemStatus,\r\n" +
                        "    0,\r\n" +
                        "    $modifyDate,\r\n" +
                        "    0,\r\n" +
                        "    $modifyDate\r\n" +
                        "FROM\r\n" +
                        "    zp_Projects_BravoVans\r\n" +
                        "WHERE\r\n" +
                        "    BravoVanID IN\r\n" +
                        "        (\r\n" +
                        "            SELECT\r\n" +
                        "                MAX(packs.BravoVanID)\r\n" +
                        "            FROM\r\n" +
                        "                zp_Projects_BravoVans AS packs\r\n" +
                        "                INNER JOIN zp_Projects AS projects\r\n" +
                        "                    ON projects.ProjectID = packs.ProjectID\r\n" +
                        "            WHERE\r\n" +
                        "                packs.BravoVanToken = $bravoVanToken\r\n" +
                        "                AND projects.ProjectUserToken = $projectUserToken\r\n" +
                        "        )\r\n" +
                        "    AND NOT EXISTS\r\n" +
                        "        (\r\n" +
                        "            SELECT\r\n" +
                        "                1\r\n" +
                        "            FROM\r\n" +
                        "                zp_Projects_BravoVans_Items AS items\r\n" +
                        "                INNER JOIN zp_Projects_BravoVans AS packs\r\n" +
                        "                    ON items.BravoVanID = packs.BravoVanID\r\n" +
                        "                INNER JOIN zp_Projects AS projects\r\n" +
                        "                    ON projects.ProjectID = packs.ProjectID\r\n" +
                        "            WHERE\r\n" +
                        "                packs.BravoVanToken = $bravoVanToken\r\n" +
                        "                AND projects.ProjectUserToken = $projectUserToken\r\n" +
                        "                AND items.ItemData = $itemData\r\n" +
                        "                AND items.ItemType = $itemType\r\n" +
                        "        )\r\n" +
                        ";",
                        new List<DataParameter>()
                        {
                            new DataParameter() { Key = "$bravoVanToken", Value = bravoVanToken },
                            new DataParameter() { Key = "$projectUserToken", Value = projectUserToken },
                            new DataParameter() { Key = "$itemData", Value = itemData },
                            new DataParameter() { Key = "$extraData", Value = itemExtraData },
                            new DataParameter() { Key = "$itemType", Value = itemType },
                            new DataParameter() { Key = "$itemUniqueAccess", Value = itemUniqueAccess },
                            new DataParameter() { Key = "$itemAddedOn", Value = itemAddedOn },
                            new DataParameter() { Key = "$itemAddedBy", Value = itemAddedBy },
                            new DataParameter() { Key = "$itemStatus", Value = itemStatus },
                            new DataParameter() { Key = "$modifyDate", Value = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") }
                        },
                        null
                    ));
                    // Only access and status change on an existing item. Extra data, added-on and
                    // added-by from later messages are ignored, and only the items of the project's
                    // pack rows with the token are matched.
                    itemRequests.Add(new DataRequest("" +
                        "UPDATE\r\n" +
                        "    zp_Projects_BravoVans_Items\r\n" +
                        "SET\r\n" +
                        "    UniqueAccess = $itemUniqueAccess,\r\n" +
                        "    Status = $itemStatus,\r\n" +
                        "    UserModified = 0,\r\n" +
                        "    ModifyDate = $modifyDate\r\n" +
                        "WHERE\r\n" +
                        "    BravoVanItemID IN\r\n" +
                        "        (\r\n" +
                        "            SELECT\r\n" +
                        "                items.BravoVanItemID\r\n" +
                        "            FROM\r\n" +
                        "                zp_Projects_BravoVans_Items AS items\r\n" +
                        "                INNER JOIN zp_Projects_BravoVans AS packs\r\n" +
                        "                    ON items.BravoVanID = packs.BravoVanID\r\n" +
                        "                INNER JOIN zp_Projects AS projects\r\n" +
                        "                    ON projects.ProjectID = packs.ProjectID\r\n" +
                        "            WHERE\r\n" +
                        "                packs.BravoVanToken = $bravoVanToken\r\n" +
                        "                AND projects.ProjectUserToken = $projectUserToken\r\n" +
                        "                AND items.ItemData = $itemData\r\n" +
                        "                AND items.ItemType = $itemType\r\n" +
                        "        )\r\n" +
                        ";",
                        new List<DataParameter>()
                        {
                            new DataParameter() { Key = "$bravoVanToken", Value = bravoVanToken },
                            new DataParameter() { Key = "$projectUserToken", Value = projectUserToken },
                            new DataParameter() { Key = "$itemData", Value = itemData },
                            new DataParameter() { Key = "$extraData", Value = itemExtraData },
                            new DataParameter() { Key = "$itemType", Value = itemType },
                            new DataParameter() { Key = "$itemUniqueAccess", Value = itemUniqueAccess },
                            new DataParameter() { Key = "$itemAddedOn", Value = itemAddedOn },
                            new DataParameter() { Key = "$itemAddedBy", Value = itemAddedBy },
                            new DataParameter() { Key = "$itemStatus", Value = itemStatus },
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
                try { _logger.Log("Error: Realtime data. Unable to process external project Bravovan items."); } catch { }
                // A bare throw keeps the original exception and its stack trace. The partly filled
                // request list is dropped, so the caller receives either all requests for the pack
                // or none.
                throw;
            }
        }

    }
}
