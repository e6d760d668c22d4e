using GalmeFen.Helper;
using GalmeFen.Models;
using GalmeFen.Storage;
using GalmeFen.User;

using LorraLix.Models;

namespace GalmeFen.Projects
{
    #region Interface
    /// <summary>
    /// Interface for creating and registering a project.
    /// </summary>
    public interface IProjectCreate
    {
        /// <summary>
        /// Registers a new project locally and for sync if the daemon is running.
        /// </summary>
        /// <remarks>This method is synchronous and will block the calling thread until the registration
        /// is complete.</remarks>
        /// <param name="projectFolder">The folder path where the project files are located. This should be a valid directory path.</param>
        /// <param name="projectType">The type of project to be registered, which determines the initial project structure.</param>
        /// <param name="projectUsers">A list of users associated with the project, used for permissions.</param>
        /// <param name="settings">The settings that apply to this registration.</param>
        /// <returns>The registered ProjectModel, which includes metadata and other details about the project.</returns>
        public ProjectModel Register(string projectFolder, ProjectTypes projectType, List<ProjectUserModel> projectUsers, Settings settings);

        /// <summary>
        /// Registers a new project locally and for sync if the daemon is running.
        /// </summary>
        /// <remarks>This method is asynchronous and will not block the calling thread.</remarks>
        /// <param name="projectFolder">The folder path where the project files are located. This should be a valid directory path.</param>
        /// <param name="projectType">The type of project to be registered, which determines the initial project structure.</param>
        /// <param name="projectUsers">A list of users associated with the project, used for permissions.</param>
        /// <param name="settings">The settings that apply to this registration.</param>
        /// <returns>The registered ProjectModel, which includes metadata and other details about the project.</returns>
        public Task<ProjectModel> RegisterAsync(string projectFolder, ProjectTypes projectType, List<ProjectUserModel> projectUsers, Settings settings);

        /// <summary>
        /// Registers a user account as a project locally and for sync if the daemon is running.
        /// </summary>
        /// <remarks>This method is synchronous and will block the calling thread until the registration
        /// is complete.</remarks>
        /// <param name="accessToken">The global access token used to associate this registration with a user's account.</param>
        /// <param name="rootPath">The root directory path to use for the project files. This path is used to determine where the project files will be created.</param>
        /// <param name="settings">The settings that apply to this registration.</param>
        /// <returns>The registered ProjectModel, which includes metadata and other details about the project.</returns>
        public ProjectModel RegisterUser(string accessToken, string rootPath, Settings settings);

        /// <summary>
        /// Registers a user account as a project locally and for sync if the daemon is running.
        /// </summary>
        /// <remarks>This method is asynchronous and will not block the calling thread.</remarks>
        /// <param name="accessToken">The global access token used to associate this registration with a user's account.</param>
        /// <param name="rootPath">The root directory path to use for the project files. This path is used to determine where the project files will be created.</param>
        /// <param name="settings">The settings that apply to this registration.</param>
        /// <returns>The registered ProjectModel, which includes metadata and other details about the project.</returns>
        public Task<ProjectModel> RegisterUserAsync(string accessToken, string rootPath, Settings settings);
    }
    #endregion

    /// <summary>
    /// Handles the creation of a new project for a user.
    /// </summary>
    public class ProjectCreate : IProjectCreate
    {
        /// <summary>
        /// Gets the <see cref="IProjectRetrieveLocal"/> instance used to retrieve project information from the local
        /// storage.
        /// </summary>
        private IProjectRetrieveLocal _projectRetrieveLocal;
        /// <summary>
        /// Gets the <see cref="IRetrieveUser"/> interface, which provides methods for retrieving user information.
        /// </summary>
        private IRetrieveUser _retrieveUser;
        /// <summary>
        /// Gets the <see cref="IProjectRegisterExternal"/> instance used to register this entity by external source.
        /// </summary>
        private IProjectRegisterExternal _projectRegisterExternal;
        /// <summary>
        /// Gets the <see cref="IProjectRegisterLocal"/> instance used to register this entity by local source.
        /// </summary>
        private IProjectRegisterLocal _projectRegisterLocal;
        /// <summary>
        /// Gets the <see cref="IStorageExclusionsLocal"/> instance used to manage storage exclusions.
        /// </summary>
        private IStorageExclusionsLocal _storageExclusionsLocal;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectCreate"/> class.
        /// </summary>
        /// <param name="_projectRetrieveLocal">The <see cref="IProjectRetrieveLocal"/> instance used to retrieve project information from the local
        /// storage.</param>
        /// <param name="_retrieveUser">The <see cref="IRetrieveUser"/> interface, which provides methods for retrieving user information.</param>
        /// <param name="_projectRegisterExternal">The <see cref="IProjectRegisterExternal"/> instance used to register this entity by external source.</param>
        /// <param name="_projectRegisterLocal">The <see cref="IProjectRegisterLocal"/> instance used to register this entity by local source.</param>
        /// <param name="_storageExclusionsLocal">The <see cref="IStorageExclusionsLocal"/> instance used to manage storage exclusions.</param>
        public ProjectCreate(IProjectRetrieveLocal _projectRetrieveLocal, IRetrieveUser _retrieveUser, IProjectRegisterExternal _projectRegisterExternal, IProjectRegisterLocal _projectRegisterLocal, IStorageExclusionsLocal _storageExclusionsLocal)
        {
            this._projectRetrieveLocal = _projectRetrieveLocal;
            this._retrieveUser = _retrieveUser;
            this._projectRegisterExternal = _projectRegisterExternal;
            this._projectRegisterLocal = _projectRegisterLocal;
            this._storageExclusionsLocal = _storageExclusionsLocal;
        }

        /// <summary>
        /// Registers a new project locally and for sync if the daemon is running.
        /// </summary>
        /// <remarks>This method is synchronous and will block the calling thread until the registration is complete.</remarks>
        /// <param name="projectFolder">The folder path where the project files are located. This should be a valid directory path.</param>
        /// <param name="projectType">The type of project to be registered, which determines the initial project structure.</param>
        /// <param name="projectUsers">A list of users associated with the project, used for permissions.</param>
        /// <param name="settings">The settings that apply to this registration.</param>
        /// <returns>The registered ProjectModel, which includes metadata and other details about the project.</returns>
        public ProjectModel Register(string projectFolder, ProjectTypes projectType, List<ProjectUserModel> projectUsers, Settings settings)
        {
            try
            {
                // Check for existing project in local database
                ProjectModel projectModel = _projectRetrieveLocal.GetProjectByFolder(projectFolder);

                // If a project with a token already exists for this folder, it is returned as is
                // and no external, local or exclusion call is made, so repeated calls for one
                // folder register it once.
                if (projectModel != null && !string.IsNullOrEmpty(projectModel.ProjectUserToken))
                {
                    return projectModel;
                }

                // Get user logines for check
                UserModel userModel = _retrieveUser.RetrieveUserData();

                // Go register the project for sync external provider
                ProjectCreateModel? projectCreateModel = _projectRegisterExternal.RegisterByFolder(Guid.Empty, projectType, userModel.LoginToken, projectFolder, settings);

                // A null from the external service returns null to the caller before anything is
                // written locally, so no half-registered local record is left behind.
                if (projectCreateModel == null)
                {
                    return null;
                }

                // Set project users based on LAN targets when the app is a project share scan
                projectCreateModel.ProjectUsers = projectUsers;

                // Go register the project locally
                _projectRegisterLocal.Register(projectCreateModel);

                // Any project type other than FileTransfer is excluded under the "Unity" label.
                string storageType = projectType == ProjectTypes.FileTransfer ? "File Transfer" : "Unity";

                // Go set the local storage location as excluded for this project
                _storageExclusionsLocal.SetExclude(projectCreateModel.ProjectUserToken, storageType, settings.BuildType);

                ProjectModel model = ProcessModelTranslation(projectCreateModel);

                return model;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Registers a new project locally and for sync if the daemon is running.
        /// </summary>
        /// <remarks>This method is asynchronous and will not block the calling thread.</remarks>
        /// <param name="projectFolder">The folder path where the project files are located. This should be a valid directory path.</param>
        /// <param name="projectType">The type of project to be registered, which determines the initial project structure.</param>
        /// <param name="projectUsers">A list of users associated with the project, used for permissions.</param>
        /// <param name="settings">The settings that apply to this registration.</param>
        /// <returns>The registered ProjectModel, which includes metadata and other details about the project.</returns>
        public async Task<ProjectModel> RegisterAsync(string projectFolder, ProjectTypes projectType, List<ProjectUserModel> projectUsers, Settings settings)
        {
            try
            {
                // Check for existing project in local database
                ProjectModel projectModel = _projectRetrieveLocal.GetProjectByFolder(projectFolder);

                // An existing project with an empty token does not count as registered, and
                // registration goes ahead for that folder.
                if (projectModel != null && !string.IsNullOrEmpty(projectModel.ProjectUserToken))
                {
                    return projectModel;
                }

                // Get user logines for check
                UserModel userModel = await _retrieveUser.RetrieveUserDataAsync();

                // Go register the project for sync external provider
                ProjectCreateModel? projectCreateModel = await _projectRegisterExternal.RegisterByFolderAsync(Guid.Empty, projectType, userModel.LoginToken, projectFolder, settings);

                if (projectCreateModel == null)
                {
                    // Null here means the external registration produced nothing, so local storage
                    // is left untouched.
                    return null;
                }

                // Set project users based on LAN targets when the app is a project share scan
                projectCreateModel.ProjectUsers = projectUsers;

                // Go register the project locally
                await _projectRegisterLocal.RegisterAsync(projectCreateModel);

                string storageType = projectType == ProjectTypes.FileTransfer ? "File Transfer" : "Unity";

                // Go set the local storage location as excluded for this project
                await _storageExclusionsLocal.SetExcludeAsync(projectCreateModel.ProjectUserToken, storageType, settings.BuildType);

                ProjectModel model = ProcessModelTranslation(projectCreateModel);

                return model;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Registers a user account as a project locally and for sync if the daemon is running.
        /// </summary>
        /// <remarks>This method is synchronous and will block the calling thread until the registration is complete.</remarks>
        /// <param name="accessToken">The global access token used to associate this registration with a user's account.</param>
        /// <param name="rootPath">The root directory path to use for the project files. This path is used to determine where the project files will be created.</param>
        /// <param name="settings">The settings that apply to this registration.</param>
        /// <returns>The registered ProjectModel, which includes metadata and other details about the project.</returns>
        public ProjectModel RegisterUser(string accessToken, string rootPath, Settings settings)
        {
            try
            {
                // Go register the project for sync external provider
                ProjectCreateModel? projectCreateModel = _projectRegisterExternal.RegisterByUser(accessToken, rootPath, settings);

                if (projectCreateModel == null)
                {
                    return null;
                }

                // Go register the project locally
                _projectRegisterLocal.Register(projectCreateModel);

                // The storage label comes from the type the service returned, not from any value
                // the caller supplied.
                string StorageType = projectCreateModel.ProjectType == ProjectTypes.FileTransfer ? "File Transfer" : "Unity";

                // Go set the local storage location as excluded for this project
                _storageExclusionsLocal.SetExclude(projectCreateModel.ProjectUserToken, StorageType, settings.BuildType);

                ProjectModel model = ProcessModelTranslation(projectCreateModel);

                return model;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Registers a user account as a project locally and for sync if the daemon is running.
        /// </summary>
        /// <remarks>This method is asynchronous and will not block the calling thread.</remarks>
        /// <param name="accessToken">The global access token used to associate this registration with a user's account.</param>
        /// <param name="rootPath">The root directory path to use for the project files. This path is used to determine where the project files will be created.</param>
        /// <param name="settings">The settings that apply to this registration.</param>
        /// <returns>The registered ProjectModel, which includes metadata and other details about the project.</returns>
        public async Task<ProjectModel> RegisterUserAsync(string accessToken, string rootPath, Settings settings)
        {
            try
            {
                // Go register the project for sync external provider
                ProjectCreateModel? projectCreateModel = await _projectRegisterExternal.RegisterByUserAsync(accessToken, rootPath, settings);

                if (projectCreateModel == null)
                {
                    return null;
                }

                // Go register the project locally
                await _projectRegisterLocal.RegisterAsync(projectCreateModel);

                // Any project type other than FileTransfer is labelled "Unity" for the exclusion.
                string StorageType = projectCreateModel.ProjectType == ProjectTypes.FileTransfer ? "File Transfer" : "Unity";

                // Go set the local storage location as excluded for this project
                await _storageExclusionsLocal.SetExcludeAsync(projectCreateModel.ProjectUserToken, StorageType, settings.BuildType);

                ProjectModel model = ProcessModelTranslation(projectCreateModel);

                return model;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Converts a ProjectCreateModel into a ProjectModel, which is used for storage and retrieval of project data.
        /// </summary>
        /// <param name="projectCreateModel">The ProjectCreateModel containing the project data to be processed. This model holds information about the project that has just been created.</param>
        /// <returns>A ProjectModel instance representing the processed project created from the given ProjectCreateModel. This model is suitable for database storage and retrieval operations.</returns>
        private ProjectModel ProcessModelTranslation(ProjectCreateModel projectCreateModel)
        {
            try
            {
                // A null input gives a placeholder model with empty strings, zero amounts, no
                // users and Guid.Empty as the download item token, not null.
                if (projectCreateModel == null)
                {
                    return new(string.Empty, string.Empty, ProjectTypes.FileTransfer, false, string.Empty, 0, 0, false, [], Guid.Empty.ToString(), false);
                }

                ProjectModel model = new(projectCreateModel.ProjectUserToken, projectCreateModel.DisplayName, projectCreateModel.ProjectType, projectCreateModel.Owner, projectCreateModel.ProjectFolder, projectCreateModel.UploadAmount, projectCreateModel.DownloadAmount, projectCreateModel.SendEmails, projectCreateModel.ProjectUsers, projectCreateModel.DownloadItemToken, projectCreateModel.LastTransferCriticalError);

                return model;
            }
            catch
            {
                throw;
            }
        }
    }
}
