/*
 * Loads one project row from zp_Projects, found either by its local root folder or by its project
 * user token, and turns it into a ProjectModel. Each public lookup builds a parameterised
 * DataRequest, runs it through the data accessor, maps the first row with ProcessProject, then
 * appends the project's users from the user-list retriever. When no usable row comes back, the
 * shared failure model with an empty token is returned and the user-list step is skipped. The sync
 * and async variants take the same steps in the same order.
 */
using System.Data;
using GalmeFen.Helper;
using GalmeFen.Models;
using LorraLix.DataAccess;

namespace GalmeFen.Projects
{
    internal class ProjectRetrieveLocal : IProjectRetrieveLocal
    {
        private IDataAccessor _dataAccessor;
        private IProjectUserListRetrieveLocal _userListRetriever;

        private const ProjectTypes folderProjectType = ProjectTypes.FileTransfer;

        /// <summary>
        /// Returned for every lookup that finds no usable row, so one instance is shared by all
        /// failed calls. Its ProjectUserToken is string.Empty, which is what the public methods
        /// test to spot a failure, so the user-list step never runs on it.
        /// </summary>
        private readonly ProjectModel FailProjectModel;

        public ProjectRetrieveLocal(IDataAccessor _dataAccessor, IProjectUserListRetrieveLocal _userListRetriever)
        {
            this._dataAccessor = _dataAccessor;
            this._userListRetriever = _userListRetriever;

            FailProjectModel = new ProjectModel(string.Empty, string.Empty,
                ProjectTypes.FileTransfer, false, string.Empty, 0, 0,
                false, [], Guid.Empty.ToString(), false);
        }

        public ProjectModel GetProjectByFolder(string rootPath)
        {
            try
            {
                var projectData = _dataAccessor.Retrieve(GetProjectCreateByFolderRequest(rootPath));
                var project = ProcessProject(projectData);

                // An empty token means ProcessProject found nothing, or the row's token text was
                // empty, so users are not fetched and the model is returned as it is.
                if (project.ProjectUserToken == string.Empty)
                {
                    return project;
                }

                // Users are appended to the list that ProcessProject created empty, and the
                // retriever is given the already-mapped project.
                project.ProjectUsers.AddRange(_userListRetriever.Retrieve(project));
                return project;
            }
            catch
            {
                throw;
            }
        }

        public async Task<ProjectModel> GetProjectByFolderAsync(string rootPath)
        {
            try
            {
                var projectData = await _dataAccessor.RetrieveAsync(GetProjectCreateByFolderRequest(rootPath));
                var project = ProcessProject(projectData);

                if (project.ProjectUserToken == string.Empty)
                {
                    return project;
                }

                project.ProjectUsers.AddRange(await _userListRetriever.RetrieveAsync(project));
                return project;
            }
            catch
            {
                throw;
            }
        }

        public ProjectModel GetProjectByToken(Guid projectUserToken)
        {
            try
            {
                // Guid.ToString gives the lowercase hyphenated form, and
                // GetProjectCreateByTokenRequest upper-cases it before binding.
                var projectData = _dataAccessor.Retrieve(GetProjectCreateByTokenRequest(projectUserToken.ToString()));
                var project = ProcessProject(projectData);

                if (project.ProjectUserToken == string.Empty)
                {
                    return project;
                }

                project.ProjectUsers.AddRange(_userListRetriever.Retrieve(project));
                return project;
            }
            catch
            {
                throw;
            }
        }

        public async Task<ProjectModel> GetProjectByTokenAsync(Guid projectUserToken)
        {
            try
            {
                var projectData = await _dataAccessor.RetrieveAsync(GetProjectCreateByTokenRequest(projectUserToken.ToString()));
                var project = ProcessProject(projectData);

                if (project.ProjectUserToken == string.Empty)
                {
                    return project;
                }

                project.ProjectUsers.AddRange(await _userListRetriever.RetrieveAsync(project));
                return project;
            }
            catch
            {
                throw;
            }
        }

        private DataRequest GetProjectCreateByFolderRequest(string rootPath)
        {
            try
            {
                // Matches the folder text exactly as passed, with no change to case or separators,
                // and leaves out any row whose ProjectType begins with DELETE. If several rows
                // match, ProcessProject uses only the first.
                var sql = @"
                    SELECT
                        ProjectUserToken,
                        DisplayName,
                        LocalRootFolder,
                        ProjectType,
                        Owner,
                        SendEmails
                    FROM
                        zp_Projects
                    WHERE
                        LocalRootFolder = $folderPath
                        AND ProjectType NOT LIKE 'DELETE%'
                    ;";

                // The path is bound under the same $folderPath name used in the SQL, rather than
                // joined into the query text.
                List<DataParameter> parameters =
                [
                    new DataParameter
                    {
                        Key = "$folderPath",
                        Value = rootPath
                    }
                ];

                return new(sql, parameters);
            }
            catch
            {
                throw;
            }
        }

        private DataRequest GetProjectCreateByTokenRequest(string projectUserToken)
        {
            try
            {
                var sql = @"
                    SELECT
                        ProjectUserToken,
                        DisplayName,
                        LocalRootFolder,
                        ProjectType,
                        Owner,
                        SendEmails
                    FROM
                        zp_Projects
                    WHERE
                        ProjectUserToken = $projectUserToken
                        AND ProjectType NOT LIKE 'DELETE%'
                    ;";

                List<DataParameter> parameters =
                [
                    new DataParameter
                    {
                        // Upper-casing matches the form that ProjectSetFolderLocal,
                        // ProjectUpdateEmailStatusLocal and ProjectUpdateUserListLocal use when
                        // they write or match on the token.
                        Key = "$projectUserToken",
                        Value = projectUserToken.ToUpper()
                    }
                ];

                return new(sql, parameters);
            }
            catch
            {
                throw;
            }
        }

        private ProjectModel ProcessProject(DataSet projectData)
        {
            try
            {
                // A null set, a set with no tables, or an empty first table all count as not found
                // and yield the shared failure model.
                if(projectData == null || projectData.Tables.Count == 0 || projectData.Tables[0].Rows.Count == 0)
                {
                    return FailProjectModel;
                }

                // Only row 0 of table 0 is read, and any further rows are ignored.
                var projectToken = projectData.Tables[0].Rows[0]["ProjectUserToken"].ToString();

                if (projectToken == null)
                {
                    return FailProjectModel;
                }

                var localRootFolder = projectData.Tables[0].Rows[0]["LocalRootFolder"].ToString();

                if (localRootFolder == null)
                {
                    return FailProjectModel;
                }

                var displayName = projectData.Tables[0].Rows[0]["DisplayName"].ToString();

                if (displayName == null)
                {
                    return FailProjectModel;
                }

                // Only the exact text "File Transfer" maps to FileTransfer. Any other value,
                // including a NULL column, becomes Unity.
                var projectType = (projectData.Tables[0].Rows[0]["ProjectType"].ToString() == "File Transfer") ? ProjectTypes.FileTransfer : ProjectTypes.Unity;
                // Owner and SendEmails are true only when the column text is exactly "1", the
                // value ProjectUpdateEmailStatusLocal writes for true. "0", any other text or an
                // empty value all give false.
                var ownerFlag = projectData.Tables[0].Rows[0]["Owner"].ToString() == "1";
                var sendEmails = projectData.Tables[0].Rows[0]["SendEmails"].ToString() == "1";

                // The user list starts empty and is filled by the caller. The two zero counts, the
                // empty-Guid string and the final false are fixed here rather than read from the
                // row.
                return new ProjectModel
                (
                    projectToken,
                    displayName,
                    projectType,
                    ownerFlag,
                    localRootFolder,
                    0, 0,
                    sendEmails,
                    [],
                    Guid.Empty.ToString(),
                    false
                );
            }
            catch
            {
                throw;
            }
        }
    }
}
