/*
 * Describes a project much like the creation model, but without the merge and history tokens. It
 * adds UploadTransferAmount and DownloadTransferAmount, which the constructor never sets, so both
 * start at zero until assigned. Owner and DownloadItemToken are publicly settable here.
 */
using System.Collections.Generic;
using GalmeFen.Helper;

namespace GalmeFen.Models;

public class ProjectModel
{
    #region Constructor

    public ProjectModel(string _projectUserToken, string _displayName, ProjectTypes _projectType, bool _owner, string _projectFolder, long _uploadAmount,
        long _downloadAmount, bool _sendEmails, List<ProjectUserModel> _projectUsers, string _downloadItemToken, bool _lastTransferCriticalError)
    {
        ProjectUserToken = _projectUserToken;
        DisplayName = _displayName;
        ProjectType = _projectType;
        Owner = _owner;
        ProjectFolder = _projectFolder;
        UploadAmount = _uploadAmount;
        DownloadAmount = _downloadAmount;
        SendEmails = _sendEmails;
        // The list is kept by reference, so items can still be added or removed through it even
        // though ProjectUsers has a private setter.
        ProjectUsers = _projectUsers;
        DownloadItemToken = _downloadItemToken;
        LastTransferCriticalError = _lastTransferCriticalError;
    }

    #endregion

    #region Properties

    public string ProjectUserToken { get; private set; }

    public string DisplayName { get; private set; }

    public ProjectTypes ProjectType { get; private set; }

    public bool Owner { get; set; }

    public string ProjectFolder { get; private set; }

    public long UploadAmount { get; set; }

    public long UploadTransferAmount { get; set; }

    public long DownloadAmount { get; set; }

    public long DownloadTransferAmount { get; set; }

    public bool SendEmails { get; set; }

    public List<ProjectUserModel> ProjectUsers { get; private set; }

    public string DownloadItemToken { get; set; }

    public bool LastTransferCriticalError { get; set; }

    #endregion
}
