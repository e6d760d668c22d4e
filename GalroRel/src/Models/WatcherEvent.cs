/*
 * Records one file system change: its path, its previous path and the kind of change, plus the UTC
 * time the record was made.
 */
using System;

namespace GalroRel.Models
{
    
    public class WatcherEvent
    {
        internal string FullPath { get; private set; }
        internal string OldFullPath { get; private set; }
        internal EventTypes EventType { get; private set; }
        internal DateTime DateRaised { get; private set; }


        // 
        // Construction
        //
        internal WatcherEvent(string fullPath, string oldFullPath, EventTypes eventType)
        {
            FullPath = fullPath;
            OldFullPath = oldFullPath;
            EventType = eventType;
            // The time is taken when this object is built, not read from the file system.
            DateRaised = DateTime.UtcNow;
        }
        
		
        // 
        // Enumerations
        //
        internal enum EventTypes
        {
				Created	= 0
			,	Changed	= 1
			,	Deleted	= 2
			,	Renamed	= 3
        }
        
    }
    
}
