/*
 * Identifies one project to the full check steps by its ID, user token and local path; the values
 * are set once by an internal constructor and readable only inside the assembly.
 */
namespace GalroRel.Models
{
    public class ProjectData
    {
        internal string ProjectID { get; private set; }
        internal string ProjectUserToken { get; private set; }
        internal string LocalPath { get; private set; }


        //
        // Construction
        //
        internal ProjectData( string projectID, string projectUserToken, string localPath )
        {
            ProjectID = projectID;
            ProjectUserToken = projectUserToken;
            LocalPath = localPath;
        }
        
    }
    
}
