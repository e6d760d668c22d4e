/*
 * Runs one realtime sync round and relays realtime data events from an external processor to its
 * own subscribers. Process marks the local sync time pending, gathers bytes from every local
 * retriever and sends them out for external data. It then hands that data to the external
 * processor for a sync ID and records the sync time locally and externally. Setup must run before
 * events are relayed, since it subscribes to the external processor and sets it up; Dispose
 * unsubscribes and disposes it. Handler changes to the relayed event are serialized by a private
 * lock.
 */
using System;
using System.Collections.Generic;
using LorraLix.Models;

namespace GalroRel.RealtimeSync
{
    
	internal class RealtimeProcessor : IRealtimeProcessor
	{
		//events
		private event EventHandler? RealtimeDataEvent;
		//external
		private ILocalSyncTimeUpdater _localSyncTimeUpdater;
		private IExternalSyncTimeUpdater _externalSyncTimeUpdater;
		private IEnumerable<ILocalDataRetriever> _dataRetrievers;
		private IExternalDataRetriever _externalDataRetriever;
		private IExternalDataProcessor _externalDataProcessor;
		//locking
		private readonly object _objectRealtimeLock;
		
		
		//
		// construction
		//
		public RealtimeProcessor
		(
			ILocalSyncTimeUpdater _localSyncTimeUpdater,
			IExternalSyncTimeUpdater _externalSyncTimeUpdater,
			IEnumerable<ILocalDataRetriever> _dataRetrievers,
			IExternalDataRetriever _externalDataRetriever,
			IExternalDataProcessor _externalDataProcessor 
		)
		{
			//external
			this._localSyncTimeUpdater = _localSyncTimeUpdater;
			this._externalSyncTimeUpdater = _externalSyncTimeUpdater;
			this._dataRetrievers = _dataRetrievers;
			this._externalDataRetriever = _externalDataRetriever;
			this._externalDataProcessor = _externalDataProcessor;
			//locking
			this._objectRealtimeLock = new object();
		}
		
		
		
		//
		// interface IRealtimeProcessor implementation
		//
		event EventHandler IRealtimeProcessor.RealtimeDataEvent
		{
			// Adding and removing handlers under _objectRealtimeLock keeps concurrent subscribers
			// from overwriting each other's change to the delegate.
			add
			{
				lock (_objectRealtimeLock)
				{
					RealtimeDataEvent += value;
				}
			}
			remove
			{
				lock (_objectRealtimeLock)
				{
					RealtimeDataEvent -= value;
				}
			}
		}
		
		
		public void Setup()
		{
			//handle realtime data event
			_externalDataProcessor.RealtimeDataEvent += RealtimeDataProcessEvent;
			//external
			_externalDataProcessor.Setup();
		}
		
		
		public void Dispose()
		{
			//handle realtime data event
			_externalDataProcessor.RealtimeDataEvent -= RealtimeDataProcessEvent;
			//external
			_externalDataProcessor.Dispose();
		}
		
		
        public bool Process(Settings settings)
		{
            try
            {
                // One timestamp is taken up front and used for both the pending and the final
                // local update, so both records carry the same time.
                DateTime syncTime = DateTime.UtcNow;
                //local update status
                if( !_localSyncTimeUpdater.Update( "REALTIMESYNCPENDING", syncTime ) )
                {
                    return false;
                }
                //local retrieve
                List<byte> localData = new List<byte>();
                foreach( ILocalDataRetriever dataRetriever in _dataRetrievers )
                {
                    localData.AddRange( dataRetriever.RetrieveLocalData() );
                }
                //send initial realtime data to the server
                if( localData.Count == 0 )
                {
                    return false;
                }
                byte[]? externalData = _externalDataRetriever.RetrieveExternalData( localData.ToArray(), settings );
                if( externalData == null || externalData.Length == 0 )
                {
                    return false;
                }
                string syncID = _externalDataProcessor.Process( externalData );
                // A sync ID that does not parse as a GUID ends the round as failed before either
                // status update runs.
                if( !Guid.TryParse( syncID, out Guid _ ) )
                {
                    return false;
                }
                //update status
                if( !_localSyncTimeUpdater.Update( "REALTIMESYNC", syncTime ) )
                {
                    return false;
                }
                if( !_externalSyncTimeUpdater.Update( syncID, settings ) )
                {
                    return false;
                }
            }
            catch
            {
                // Exceptions are rethrown unchanged, so callers see failures from any step, while
                // expected failures come back as false.
                throw;
            }
            return true;
		}
		
		
		
        //
        // events
        // these events are passed to the controller, using the RealtimeProcessor as an extra middle layer
        //
        private void RealtimeDataProcessEvent(object? sender, EventArgs e)
        {
            // The event is raised with the sender passed in by the external processor, not this
            // object; with no subscribers it is dropped.
            if (RealtimeDataEvent != null)
            {
                RealtimeDataEvent(sender, e);
            }
        }
		
	}
	
}
