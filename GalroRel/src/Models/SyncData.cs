/*
 * Groups the project ID, sync ID and transfer type of one sync as readonly fields assigned once in
 * the constructor.
 */
namespace GalroRel.Models
{
    internal class SyncData
    {
        public readonly string ProjectID;
        public readonly string SyncID;
        public readonly string TransferType;


        //
        // Construction
        //
        public SyncData(string projectID, string syncID, string transferType)
        {
            ProjectID = projectID;
            SyncID = syncID;
            TransferType = transferType;
        }

    }
    
}
