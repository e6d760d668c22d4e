/*
 * Event data whose payload is a string-keyed dictionary of arbitrary values, created empty;
 * callers fill it through the dictionary the property returns.
 */
using System;
using System.Collections.Generic;

namespace GalroRel.Models
{
    public class RealtimeDataEventArgs : EventArgs
    {
        public Dictionary<string,object> RealtimeData { get; private set; }


        //
        // Construction
        //
        public RealtimeDataEventArgs()
        {
            RealtimeData = new Dictionary<string, object>();
        }
        
    }
    
}
