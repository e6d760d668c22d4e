using GalmeFen.Helper;
using GalmeFen.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace GalmeFen.Projects
{
    /// <summary>
    /// This class manages the processes required for initialising a new project.
    /// </summary>
    internal class ProjectRegisterExternal : IProjectRegisterExternal
    {
        private LorraLix.ExternalAccess.IExternalAccessor _externalAccessor;
        private LorraLix.DataProcessing.IStringToDataSet _stringToDataSet;
        private LorraLix.Encryption.IEncryption _encryption;

        private readonly string methodNameByFolder;
        private readonly string methodNameByUser;

        /// <summary>
        /// Constructor for class with injected dependencies.
        /// </summary>
        /// <param name="_externalAccessor">Component that communicates with the external web service.</param>
        /// <param name="_stringToDataSet">Component that converts XML string to a dataset.</param>
        /// <param name="_encryption">Component for encrypting/decrypting data.</param>
        public ProjectRegisterExternal(
            LorraLix.ExternalAccess.IExternalAccessor _externalAccessor,
            LorraLix.DataProcessing.IStringToDataSet _stringToDataSet,
            LorraLix.Encryption.IEncryption _encryption)
        {
            try
            {
                this._externalAccessor=_externalAccessor;
                this._stringToDataSet=_stringToDataSet;
                this._encryption=_encryption;
                methodNameByFolder="RegisterFolder";
                methodNameByUser="RegisterUser";
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends request to register a project by folder name against the provided project token.
        /// </summary>
        /// <param name="projectUserToken">Existing project to send request against.</param>
        /// <param name="projectType">Project type of a new partial project.</param>
        /// <param name="loginToken">Login token of request.</param>
        /// <param name="rootPath">Full path of project.</param>
        /// <param name="settings">Details of device.</param>
        /// <returns>Data to build an ProjectModel with.</returns>
        public ProjectCreateModel RegisterByFolder(Guid projectUserToken, ProjectTypes projectType, string loginToken, string rootPath, LorraLix.Models.Settings settings)
        {
            try
            {
                // The key is reset on every call, so the encrypted folder name is tied to this
                // device's token. The shared _encryption instance is changed as a side effect.
                _encryption.SetEncryptionKey(settings.DeviceToken);

                Dictionary<string, string> passableData = new()
                {
                    {"versionToken", settings.VersionToken },
                    { "deviceID", settings.DeviceToken},
                    { "loginToken", loginToken.ToUpper() },//  Converted to upper as webservice has issues otherwise.
                    { "projectToken", projectUserToken==Guid.Empty? "" :projectUserToken.ToString().ToUpper() },//  Converted to upper as webservice has issues otherwise.
                    { "projectType", ((int)projectType).ToString()},
                    { "folderName", _encryption.Encrypt(new DirectoryInfo(rootPath).Name)},
                };
                string externalData = _externalAccessor.MakeRequest(methodNameByFolder, passableData, settings.WebserviceConnection);

                // By-folder registration keeps rootPath exactly as given. No subfolder is added
                // and no name-collision check is made.
                return ProcessProjectData(externalData, rootPath, false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends request to register a project by folder name against the provided project token.
        /// </summary>
        /// <param name="projectUserToken">Existing project to send request against.</param>
        /// <param name="projectType">Project type of a new partial project.</param>
        /// <param name="loginToken">Login token of request.</param>
        /// <param name="rootPath">Full path of project.</param>
        /// <param name="settings">Details of device.</param>
        /// <returns>Data to build an ProjectModel with.</returns>
        public async Task<ProjectCreateModel> RegisterByFolderAsync(Guid projectUserToken, ProjectTypes projectType, string loginToken, string rootPath, LorraLix.Models.Settings settings)
        {
            try
            {
                // Builds the same request as RegisterByFolder. Keep the two in step when either
                // one changes.
                _encryption.SetEncryptionKey(settings.DeviceToken);

                Dictionary<string, string> passableData = new()
                {
                    {"versionToken", settings.VersionToken },
                    { "deviceID", settings.DeviceToken},
                    { "loginToken", loginToken.ToUpper() },//  Converted to upper as webservice has issues otherwise.
                    { "projectToken", projectUserToken==Guid.Empty? "" :projectUserToken.ToString().ToUpper() },//  Converted to upper as webservice has issues otherwise.
                    { "projectType", ((int)projectType).ToString()},
                    { "folderName", _encryption.Encrypt(new DirectoryInfo(rootPath).Name)},
                };
                string externalData = await _externalAccessor.MakeRequestAsync(methodNameByFolder, passableData, settings.WebserviceConnection);

                return ProcessProjectData(externalData, rootPath, false);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends request to register a project by folder name against the provied user access token.
        /// </summary>
        /// <param name="accessToken">Authorisation token associated with a users login session.</param>
        /// <param name="rootPath">Full path of project.</param>
        /// <param name="settings">Details of device.</param>
        /// <returns>Data to build an ProjectModel with.</returns>
        public ProjectCreateModel RegisterByUser(string accessToken, string rootPath, LorraLix.Models.Settings settings)
        {
            try
            {
                // The device details are encrypted with the device token as key. The access token
                // and device ID are sent as plain text.
                _encryption.SetEncryptionKey(settings.DeviceToken);

                Dictionary<string, string> passableData = new()
                {
                    { "versionToken", settings.VersionToken},
                    { "accessToken",accessToken},
                    { "deviceID", settings.DeviceToken},
                    { "deviceName", _encryption.Encrypt(settings.DeviceDetails.DeviceName)},
                    { "deviceModel",_encryption.Encrypt(settings.DeviceDetails.DeviceModel)},
                    { "deviceOS",_encryption.Encrypt(settings.DeviceDetails.DeviceOS)},
                    { "deviceType",_encryption.Encrypt(settings.DeviceDetails.DeviceType)},
                };
                string externalData = _externalAccessor.MakeRequest(methodNameByUser, passableData, settings.WebserviceConnection);

                // true means the new project gets its own subfolder under rootPath, named after
                // the project.
                return ProcessProjectData(externalData, rootPath, true);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Asynchronously sends request to register a project by folder name against the provied user access token.
        /// </summary>
        /// <param name="accessToken">Authorisation token associated with a users login session.</param>
        /// <param name="rootPath">Full path of project.</param>
        /// <param name="settings">Details of device.</param>
        /// <returns>Data to build an ProjectModel with.</returns>
        public async Task<ProjectCreateModel> RegisterByUserAsync(string accessToken, string rootPath, LorraLix.Models.Settings settings)
        {
            try
            {
                // Builds the same request as RegisterByUser. Keep the two in step when either one
                // changes.
                _encryption.SetEncryptionKey(settings.DeviceToken);

                Dictionary<string, string> passableData = new()
                {
                    { "versionToken", settings.VersionToken},
                    { "accessToken",accessToken},
                    { "deviceID", settings.DeviceToken},
                    { "deviceName", _encryption.Encrypt(settings.DeviceDetails.DeviceName)},
                    { "deviceModel",_encryption.Encrypt(settings.DeviceDetails.DeviceModel)},
                    { "deviceOS",_encryption.Encrypt(settings.DeviceDetails.DeviceOS)},
                    { "deviceType",_encryption.Encrypt(settings.DeviceDetails.DeviceType)},
                };
                string externalData = await _externalAccessor.MakeRequestAsync(methodNameByUser, passableData, settings.WebserviceConnection);

                return ProcessProjectData(externalData, rootPath, true);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Return data to build ProjectViewModel with.
        /// </summary>
        /// <param name="externalData">WebService response.</param>
        /// <returns>Project data to construct ProjectViewModel.</returns>
        private ProjectCreateModel ProcessProjectData(string externalData, string rootPath, bool includeExternalProjectName)
        {
            try
            {
                DataSet projectData = _stringToDataSet.Convert(externalData);

                // An empty response or one with no rows gives null, not an exception. Callers must
                // check for null.
                if(String.IsNullOrEmpty(externalData)
                    ||projectData.Tables.Count==0
                    ||projectData.Tables[0].Rows.Count==0)
                {
                    return null;
                }

                string? projectToken = projectData.Tables[0].Rows[0][0].ToString()?.ToUpper();//  Converted to upper as SDK has an issue otherwise.
                // The first column of the first row holds either a token or one of these status
                // words. A status word is raised as the exception message so callers can tell the
                // failures apart.
                if(projectToken==null||projectToken=="LOGINFAIL"||projectToken=="OTHEROWNER"||projectToken=="SUBFAIL"||projectToken=="INVALID")
                {
                    throw new Exception(projectToken);
                }

                // The ?? branches cover only a null from ToString. A DBNull column gives an empty
                // string and passes through.
                string _projectToken = projectData.Tables[0].Rows[0]["ProjectUserToken"].ToString()?.ToUpper()
                                        //  Converted to upper as SDK has an issue otherwise.
                                        ??throw new Exception();
                string displayName = projectData.Tables[0].Rows[0]["DisplayName"].ToString()??throw new Exception();
                ProjectTypes projectType = projectData.Tables[0].Rows[0]["ProjectType"].ToString()=="File Transfer"
                                            ?ProjectTypes.FileTransfer
                                            :ProjectTypes.Unity;
                bool isOwner = projectData.Tables[0].Rows[0]["Owner"].ToString()=="1";
                string _mergeProjectUserToken = projectData.Tables[0].Rows[0]["MergeProjectUserToken"].ToString()?.ToUpper()
                                                //  Converted to upper as SDK has an issue otherwise.
                                            ??throw new Exception();
                string _historyProjectUserToken = projectData.Tables[0].Rows[0]["HistoryProjectUserToken"].ToString()?.ToUpper()
                                                    //  Converted to upper as SDK has an issue otherwise.
                                              ??throw new Exception();
                string projectPath = rootPath;
                // Strips a trailing stamp of 8 digits, an underscore and 6 digits. For example
                // "Plans_20240101_120000" becomes "Plans". A match at index 0 is left as it is,
                // because Index is also 0 when there is no match.
                Regex r = new("_[0-9]{8}_[0-9]{6}");
                int index = r.Match(displayName).Index;
                if(index>0)
                    displayName=displayName.Substring(0, index);

                if(includeExternalProjectName)
                {
                    projectPath=Path.Combine(rootPath, displayName);
                    // The name comes from the server. This check rejects names such as "..\x" that
                    // would resolve outside rootPath.
                    if(!IsInsideFolder(rootPath, projectPath))
                        throw new Exception();
                    // Picks a free folder name one higher than the largest existing " (n)" suffix.
                    // For example, with "Plans", "Plans (2)" and "Plans (5)" present, the result
                    // is "Plans (6)". With only "Plans" present, number starts at 1 and the result
                    // is "Plans (2)".
                    if(Directory.Exists(projectPath))
                    {
                        string[] directories = Directory.GetDirectories(rootPath);
                        int number = 1;

                        foreach(string thisDirectory in directories)
                        {
                            string thisDirectoryName = new DirectoryInfo(thisDirectory).Name;

                            if(thisDirectoryName.StartsWith(displayName+" (")
                                &&thisDirectoryName.EndsWith(")"))
                            {
                                // The search starts at displayName.Length, so a "(" inside the
                                // name itself is skipped. The substring is the text between that
                                // "(" and the final ")".
                                int nameStart = thisDirectoryName.IndexOf("(", displayName.Length);
                                if(int.TryParse(
                                    thisDirectoryName.Substring(nameStart+1, (thisDirectoryName.Length-nameStart)-2),
                                    out int thisNumber))
                                {
                                    if(thisNumber>number)
                                        number=thisNumber;
                                }
                            }
                        }

                        // The suffixed path is not checked again against IsInsideFolder or
                        // Directory.Exists.
                        number++;
                        displayName=displayName+" ("+number+")";
                        projectPath=projectPath+" ("+number+")";
                    }
                }

                // A missing or non-numeric DownloadSize becomes 0.
                if(!long.TryParse(projectData.Tables[0].Rows[0]["DownloadSize"].ToString(), out long getDownloadAmount))
                    getDownloadAmount=0;

                ProjectCreateModel projectDataModel = new(
                    _projectUserToken: _projectToken,
                    _mergeProjectUserToken: _mergeProjectUserToken,
                    _historyProjectUserToken: _historyProjectUserToken,
                    _displayName: displayName,
                    _projectType: projectType,
                    _owner: isOwner,
                    _projectFolder: projectPath,
                    _uploadAmount: 0,
                    _downloadAmount: getDownloadAmount,
                    _lastTransferCriticalError: false,
                    _projectUsers: [],
                    _downloadItemToken: Guid.Empty.ToString(),
                    _sendEmails: false
                    );

                return projectDataModel;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Determines whether a path resolves to a location below the given base folder.
        /// </summary>
        /// <param name="basePath">Base folder.</param>
        /// <param name="candidatePath">Path to check.</param>
        /// <returns>True if the path lies below the base folder.</returns>
        private static bool IsInsideFolder(string basePath, string candidatePath)
        {
            // An empty base means the current directory. A separator is appended so that, for
            // example, "C:\A" does not match "C:\AB\x". The candidate must lie strictly below the
            // base, because the base itself fails the test.
            string fullBase = Path.TrimEndingDirectorySeparator(Path.GetFullPath(String.IsNullOrEmpty(basePath) ? "." : basePath))+Path.DirectorySeparatorChar;
            string fullCandidate = Path.GetFullPath(candidatePath);
            // Ordinal comparison is case-sensitive. Paths that differ only in letter case do not
            // match.
            return fullCandidate.StartsWith(fullBase, StringComparison.Ordinal);
        }
    }
}
