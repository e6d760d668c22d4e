/*
 * Reads a count-prefixed list of BravoVan tokens for a project and, for each token, hands the same
 * reader to every injected BravoVan processor in enumeration order. Those processors read the rest
 * of the item from the stream, so their order and the fields each one consumes must match the
 * sender's layout exactly. Their requests are concatenated into one list, and any failure is
 * logged and rethrown.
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
    internal class ExternalDataItemProjectProcessor_BravoVans : IExternalDataItemProjectProcessor
    {

        // Private Variables
        private IEnumerable<IExternalDataItemBravoVanProcessor> _bravoVanProcessors;
        private ILogger _logger;
        /// <summary>
        /// Guards subscribe and unsubscribe on the event, which this class exposes only through the
        /// interface.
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
        public ExternalDataItemProjectProcessor_BravoVans(IEnumerable<IExternalDataItemBravoVanProcessor> _bravoVanProcessors, ILogger _logger)
        {
            this._bravoVanProcessors = _bravoVanProcessors;
            this._logger = _logger;
            _objectRealtimeLock = new object();
        }


        // Public Methods
        public List<DataRequest> Process(string projectUserToken, string externalToken, BinaryReader reader)
        {
            try
            {
                // Variables
                List<DataRequest> itemRequests;


                // Process data items
                itemRequests = new List<DataRequest>();
                // A two-byte unsigned count, so 0 to 65535 items; a count of zero returns an empty
                // list after consuming only those two bytes.
                ushort itemCount = reader.ReadUInt16();
                for (int f = 0; f < itemCount; f++)
                {
                    // Variables
                    string bravoVanToken;


                    // Parse values
                    bravoVanToken = reader.ReadString();


                    // Ensure format of guid
                    if (Guid.TryParse(bravoVanToken, out _) == false)
                    {
                        // Thrown before any processor reads further, so the stream is left partway
                        // through the item.
                        throw new FormatException("bravoVanToken");
                    }


                    // Process requests
                    foreach (IExternalDataItemBravoVanProcessor bravoVanProcessor in _bravoVanProcessors)
                    {
                        // Variables
                        List<DataRequest> bravoVanRequests;


                        // Process request
                        bravoVanRequests = bravoVanProcessor.Process(projectUserToken, bravoVanToken, reader);


                        // Ensure requests
                        if (bravoVanRequests == null)
                        {
                            // A null result is treated as an error rather than skipped, so a
                            // processor with nothing to add must return an empty list.
                            throw new NullReferenceException("itemRequests");
                        }


                        // Add requests
                        itemRequests.AddRange(bravoVanRequests);
                    }
                }


                // Return
                return itemRequests;
            }
            catch
            {
                // Logged in its own try so logging cannot mask the original exception, which is
                // rethrown with its stack trace.
                try { _logger.Log("Error: Realtime data. Unable to process external project Zapp packs."); } catch { }
                throw;
            }
        }

    }
}
