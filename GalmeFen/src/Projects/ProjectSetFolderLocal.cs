/*
 * Writes a new local root folder path onto the zp_Projects row that has a given project user
 * token. Both methods wrap a single UPDATE in a one-item request list and hand it to the data
 * accessor, then return true once the call completes without throwing.
 */
using LorraLix.DataAccess;

namespace GalmeFen.Projects
{
    internal class ProjectSetFolderLocal : IProjectSetFolderLocal
    {
        IDataAccessor _dataAccessor;

        public ProjectSetFolderLocal(IDataAccessor _dataAccessor)
        {
            this._dataAccessor = _dataAccessor;
        }

        public bool SetFolder(Guid projectUserToken, string folderPath)
        {
            try
            {
                // The result does not depend on how many rows changed, so a token that matches no
                // project still returns true.
                _dataAccessor.Execute(GetUpdateFolderPath(projectUserToken, folderPath));
                return true;
            }
            catch
            {
                throw;
            }
        }

        public async Task<bool> SetFolderAsync(Guid projectUserToken, string folderPath)
        {
            try
            {
                await _dataAccessor.ExecuteAsync(GetUpdateFolderPath(projectUserToken, folderPath));
                return true;
            }
            catch
            {
                throw;
            }
        }

        private List<DataRequest> GetUpdateFolderPath(Guid projectUserToken, string folderPath)
        {
            try
            {
                var sql = @"
                    UPDATE
                        zp_Projects
                    SET
                        LocalRootFolder = $localFolder
                    WHERE
                        ProjectUserToken = $projectUserToken
                    ;";

                // The token is upper-cased to match the form ProjectRetrieveLocal uses for its
                // token lookup. The folder path is stored exactly as given, and the folder lookup
                // later compares it exactly.
                List<DataParameter> parameters =
                [
                    new DataParameter
                    {
                        Key = "$localFolder",
                        Value = folderPath
                    },
                    new DataParameter
                    {
                        Key = "$projectUserToken",
                        Value = projectUserToken.ToString().ToUpper()
                    }
                ];

                return [new(sql, parameters)];
            }
            catch
            {
                throw;
            }
        }
    }
}
