/*
 * Event data that reports, for one project user token, whether a full check is running; both
 * values are fixed at construction.
 */
using System;

namespace GalroRel.Models
{
    public class FullCheckEventArgs : EventArgs
    {
        public string ProjectUserToken { get; private set; }
        public bool FullCheckRunning { get; private set; }


        //
        // Construction
        //
        public FullCheckEventArgs(string projectUserToken, bool fullCheckRunning)
        {
            ProjectUserToken = projectUserToken; 
            FullCheckRunning = fullCheckRunning;
         }

    }
    
}
