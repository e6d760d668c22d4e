/*
 * Holds the values for one project as passed in: the constructor copies its thirteen arguments
 * into properties with no checks, so null tokens or a null user list are stored unchanged. The
 * three tokens, display name, type, owner flag, folder and download item token can only be set
 * here. The transfer amounts, email flag, user list and critical-error flag stay publicly settable
 * for later updates.
 */
using System.Collections.Generic;
using GalmeFen.Helper;

namespace GalmeFen.Models
{
    public class ProjectCreateModel
    {
        #region Constructor

        public ProjectCreateModel(string _projectUserToken, string _mergeProjectUserToken, string _historyProjectUserToken, string _displayName,
            ProjectTypes _projectType, bool _owner, string _projectFolder, long _uploadAmount, long _downloadAmount, bool _sendEmails,
            List<ProjectUserModel> _projectUsers, string _downloadItemToken, bool _lastTransferCriticalError)
        {
            ProjectUserToken = _projectUserToken;
            MergeProjectUserToken = _mergeProjectUserToken;
            HistoryProjectUserToken = _historyProjectUserToken;
            DisplayName = _displayName;
            ProjectType = _projectType;
            Owner = _owner;
            ProjectFolder = _projectFolder;
            UploadAmount = _uploadAmount;
            DownloadAmount = _downloadAmount;
            SendEmails = _sendEmails;
            // The caller's list reference is stored as is, so later changes made through that list
            // show up here too.
            ProjectUsers = _projectUsers;
            DownloadItemToken = _downloadItemToken;
            LastTransferCriticalError = _lastTransferCriticalError;
        }

        #endregion

        #region Properties

        public string ProjectUserToken { get; private set; }

        public string MergeProjectUserToken { get; private set; }

        public string HistoryProjectUserToken { get; private set; }

        public string DisplayName { get; private set; }

        public ProjectTypes ProjectType { get; private set; }

        public bool Owner { get; private set; }

        public string ProjectFolder { get; private set; }

        public long UploadAmount { get; set; }

        public long DownloadAmount { get; set; }

        public bool SendEmails { get; set; }

        public List<ProjectUserModel> ProjectUsers { get; set; }

        public string DownloadItemToken { get; private set; }

        public bool LastTransferCriticalError { get; set; }

        #endregion
    }
}
