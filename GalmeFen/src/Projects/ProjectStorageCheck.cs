/*
 * Asks an external storage check whether there is room for a project, given the space it needs and
 * its number of users. One pair of methods measures a folder path for a project with no token yet
 * and passes string.Empty as the token. The other pair measures a saved project through its
 * ProjectUserToken and passes that token on. Each then reads the current user to supply the login
 * token, and returns the external StorageModel unchanged.
 */
using GalmeFen.Models;
using GalmeFen.Storage;
using GalmeFen.Transfers;
using GalmeFen.User;
using LorraLix.Models;

namespace GalmeFen.Projects
{
    public class ProjectStorageCheck(IStorageTotalFolderLocal _storageTotalFolderLocal, IRetrieveUser _retrieveUser, IProjectVerifyStorageExternal _projectVerifyStorageExternal, IProjectStorageChangeLocal _projectStorageChangeLocal) : IProjectStorageCheck
    {
        private IStorageTotalFolderLocal _storageTotalFolderLocal = _storageTotalFolderLocal;
        private IRetrieveUser _retrieveUser = _retrieveUser;
        private IProjectVerifyStorageExternal _projectVerifyStorageExternal = _projectVerifyStorageExternal;
        private IProjectStorageChangeLocal _projectStorageChangeLocal = _projectStorageChangeLocal;

        public StorageModel CheckStorage(string folderPath, int numberOfUsers, Settings settings)
        {
            try
            {
                // The size is taken before the user is read, so a failure while measuring stops
                // the call before any user lookup.
                long spaceRequired = _storageTotalFolderLocal.GetTotalSize(folderPath);
                UserModel user = _retrieveUser.RetrieveUserData();

                return _projectVerifyStorageExternal.Required(string.Empty, spaceRequired, user.LoginToken, numberOfUsers, settings);
            }
            catch
            {
                throw;
            }
        }

        public async Task<StorageModel> CheckStorageAsync(string folderPath, int numberOfUsers, Settings settings)
        {
            try
            {
                // The folder size is measured synchronously even in the async variant, so this
                // call blocks until the size is known.
                long spaceRequired = _storageTotalFolderLocal.GetTotalSize(folderPath);
                UserModel user = await _retrieveUser.RetrieveUserDataAsync();

                return await _projectVerifyStorageExternal.RequiredAsync(string.Empty, spaceRequired, user.LoginToken, numberOfUsers, settings);
            }
            catch
            {
                throw;
            }
        }

        public StorageModel CheckStorage(ProjectModel project, int numberOfUsers, Settings settings)
        {
            try
            {
                // Here the size is looked up by the stored project token, not by a folder path.
                long spaceRequired = _projectStorageChangeLocal.GetTotalSize(project.ProjectUserToken);
                UserModel user = _retrieveUser.RetrieveUserData();

                return _projectVerifyStorageExternal.Required(project.ProjectUserToken, spaceRequired, user.LoginToken, numberOfUsers, settings);
            }
            catch
            {
                throw;
            }
        }

        public async Task<StorageModel> CheckStorageAsync(ProjectModel project, int numberOfUsers, Settings settings)
        {
            try
            {
                long spaceRequired = await _projectStorageChangeLocal.GetTotalSizeAsync(project.ProjectUserToken);
                UserModel user = await _retrieveUser.RetrieveUserDataAsync();

                // Both awaits run one after the other, so the external check starts only after the
                // size and the user are both known.
                return await _projectVerifyStorageExternal.RequiredAsync(project.ProjectUserToken, spaceRequired, user.LoginToken, numberOfUsers, settings);
            }
            catch
            {
                throw;
            }
        }
    }
}
