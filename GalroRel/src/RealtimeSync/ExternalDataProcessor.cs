/*
 * Applies a sync payload received from the server to the local database, and relays realtime
 * notifications from a set of item processors to this object's own subscribers. Process reads a
 * length-prefixed token string, which must parse as a Guid. If any bytes remain, it passes one
 * shared BinaryReader to each item processor in enumeration order. Each processor consumes its own
 * section of the stream and returns data requests, and all the collected requests are executed in
 * one batch. Setup subscribes to every item processor's event before starting it, and Dispose
 * unsubscribes from each one and disposes it.
 */
using LorraLix.DataAccess;

namespace GalroRel.RealtimeSync
{
    internal class ExternalDataProcessor : IExternalDataProcessor
    {
        /// <summary>
        /// The enumeration order must match the order of the sections in the payload, because every
        /// processor reads from the same stream position the previous one left behind.
        /// </summary>
        private readonly IEnumerable<IExternalDataItemProcessor> _externalItemProcessors;
        private readonly IDataAccessor _dataAccessor;

        /// <summary>
        /// Guards only the adding and removing of subscribers to the relayed event.
        /// </summary>
        private readonly object _objectRealtimeLock;

        public ExternalDataProcessor(
            IEnumerable<IExternalDataItemProcessor> _externalItemProcessors,
            IDataAccessor _dataAccessor
        ) {
            this._externalItemProcessors = _externalItemProcessors;
            this._dataAccessor = _dataAccessor;

            this._objectRealtimeLock = new object();
        }

        private event EventHandler? RealtimeDataEvent;
        /// <summary>
        /// Explicit interface event whose add and remove run under a lock, so concurrent subscribe
        /// and unsubscribe calls do not lose handlers.
        /// </summary>
        event EventHandler? IExternalDataProcessor.RealtimeDataEvent {
            add {
                lock (this._objectRealtimeLock) {
                    this.RealtimeDataEvent += value;
                }
            }
            remove {
                lock (this._objectRealtimeLock) {
                    this.RealtimeDataEvent -= value;
                }
            }
        }

        public void Setup() {
            foreach (IExternalDataItemProcessor itemProcessor in this._externalItemProcessors) {
                // The handler is attached before the processor's Setup runs, so any event it
                // raises during Setup is already relayed.
                itemProcessor.RealtimeDataEvent += this.RealtimeDataProcessEvent;
                itemProcessor.Setup();
            }
        }

        public void Dispose() {
            foreach (IExternalDataItemProcessor itemProcessor in this._externalItemProcessors) {
                itemProcessor.RealtimeDataEvent -= this.RealtimeDataProcessEvent;
                itemProcessor.Dispose();
            }
        }

        public string Process(byte[] externalData) {
            try {
                ArgumentNullException.ThrowIfNull(externalData, nameof(externalData));

                List<DataRequest> itemRequests = new List<DataRequest>();

                using (MemoryStream read = new MemoryStream(externalData)) {
                    using (BinaryReader reader = new BinaryReader(read)) {
                        // BinaryReader.ReadString reads a 7-bit encoded length followed by UTF-8
                        // bytes; a stream too short for that prefix throws EndOfStreamException.
                        string externalToken = reader.ReadString();
                        // A token that is not Guid text rejects the whole payload before any item
                        // processor reads from the stream.
                        if (!Guid.TryParse(externalToken, out Guid externalTokenGuid)) {
                            throw new FormatException(nameof(externalToken));
                        }
                        
                        // Check if more data to read
                        if (reader.BaseStream.Position != reader.BaseStream.Length) {
                            // A payload that holds only the token skips every processor, and
                            // Execute then receives an empty list.
                            foreach (IExternalDataItemProcessor itemProcessor in this._externalItemProcessors) {
                                List<DataRequest>? externalItemRequests = itemProcessor.Process(externalToken, reader);
                                if (externalItemRequests == null) throw new NullReferenceException(nameof(itemRequests));

                                // Requests are only collected here; they run together in the
                                // single Execute call after the loop, so if a processor throws,
                                // none of this call's requests are executed.
                                itemRequests.AddRange(externalItemRequests);
                            }
                        }

                        // Process data
                        this._dataAccessor.Execute(itemRequests);

                        // Returns the token string as it was read, not the parsed Guid.
                        return externalToken;
                    }
                }
            }
            catch {
                throw;
            }
        }

        /// <summary>
        /// Forwards the item processor's own sender and arguments unchanged.
        /// </summary>
        private void RealtimeDataProcessEvent(object? sender, EventArgs e) {
            this.RealtimeDataEvent?.Invoke(sender, e);
        }
    }
}
