/*
 * Event data describing one user of a project: tokens, name, email, device, a share type, a share
 * date kept as a string and an active flag. All eight values come from the constructor and cannot
 * change afterwards, since each setter is private.
 */
using System;

namespace GalroRel.Models
{
    
    public class ProjectUserEventArgs : EventArgs
    {
        public string ProjectUserToken { get; private set; }
        public string ExternalToken { get; private set; }
        public string Name { get; private set; }
        public string Email { get; private set; }
        public string DeviceName { get; private set; }
        public int ShareType { get; private set; }
        public string ShareDate { get; private set; }
        public bool IsActive { get; private set; }


        //
        // Construction
        //
        public ProjectUserEventArgs(string projectUserToken, string externalToken, string name, string email, string deviceName, int shareType, string shareDate, bool isActive)
        {
            ProjectUserToken = projectUserToken; 
            ExternalToken = externalToken;
            Name = name;
            Email = email;
            DeviceName = deviceName;
            ShareType = shareType;
            ShareDate = shareDate;
            IsActive = isActive;
        }

    }
    
}
