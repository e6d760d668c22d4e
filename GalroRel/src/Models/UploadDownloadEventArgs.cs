/*
 * Event data carrying, for one project user token, an upload amount and a download amount; either
 * amount may be null, so one event can report only one direction.
 */
using System;

namespace GalroRel.Models
{
    public class UploadDownloadEventArgs : EventArgs
    {
        public string ProjectUserToken { get; private set; }
        public long? UploadAmount { get; private set; }
        public long? DownloadAmount { get; private set; }


        //
        // Construction
        //
        public UploadDownloadEventArgs(string projectUserToken, long? uploadAmount, long? downloadAmount)
        {
            ProjectUserToken = projectUserToken; 
            UploadAmount = uploadAmount;
            DownloadAmount = downloadAmount;
        }

    }

}
