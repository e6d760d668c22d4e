/*
 * Describes one user a project is shared with. The constructor always sets ShareTypeDescription to
 * an empty string, so callers must fill it in later through its public setter. Name, DeviceName
 * and ShareType can also change, while the external token, email and share date stay fixed.
 */
using GalmeFen.Helper;

namespace GalmeFen.Models;

public class ProjectUserModel
{
    #region Constructor

    public ProjectUserModel(string _externalToken, string _name, string _email, string _deviceName, ShareTypes _shareType, string _shareDate)
    {
        ExternalToken = _externalToken;
        Name = _name;
        Email = _email;
        DeviceName = _deviceName;
        ShareType = _shareType;
        ShareTypeDescription = string.Empty;
        ShareDate = _shareDate;
    }

    #endregion

    #region Properties

    public string ExternalToken { get; private set; }

    public string Name { get; set; }

    public string Email { get; private set; }

    public string DeviceName { get; set; }

    public ShareTypes ShareType { get; set; }

    public string ShareTypeDescription { get; set; }

    public string ShareDate { get; private set; }

    #endregion
}
