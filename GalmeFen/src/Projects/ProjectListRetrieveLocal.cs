/*
 * Loads the locally stored project list. One SQL request selects the top-level, non-deleted
 * project rows sorted by display name, and ProcessProject turns each row into a ProjectModel.
 * GetProjects or GetProjectsAsync then complete every model by calling the three injected
 * components: project users, pending upload size and last critical transfer. The query and
 * conversion must come first, because these per-project lookups need the finished models and their
 * ProjectUserToken. Both public methods follow the same steps. Any exception is rethrown
 * unchanged.
 */
using GalmeFen.Helper;
using GalmeFen.Models;
using GalmeFen.Transfers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace GalmeFen.Projects
{
    /// <summary>
    /// This class retrieves project data from the local database.
    /// </summary>
    internal class ProjectListRetrieveLocal : IProjectListRetrieveLocal
    {
        /// <summary>
        /// Returns the user list for a given project model. The result is appended to that model's
        /// ProjectUsers.
        /// </summary>
        private IProjectUserListRetrieveLocal _userListRetriever;
        /// <summary>
        /// Looked up by ProjectUserToken to fill each model's UploadAmount.
        /// </summary>
        private IProjectStorageChangeLocal _uploadAmountGetter;
        /// <summary>
        /// Supplies the last transfer's critical flag, direction and amount for a ProjectUserToken.
        /// </summary>
        private IProjectCheckLastTransferCriticalLocal _lastTransferCriticalGetter;
        /// <summary>
        /// Runs the project query built by GetAllProjectsRequest against the local database.
        /// </summary>
        private LorraLix.DataAccess.IDataAccessor _dataAccessor;

        /// <summary>
        /// Constructor for class with injected dependencies.
        /// </summary>
        /// <param name="_userListRetriever">Retrieves local projoect user data.</param>
        /// <param name="_uploadAmountGetter">Gets the amount of data waiting to upload to the server for a particular project.</param>
        /// <param name="_lastTransferCriticalGetter">Determines if the last attempted transfer had a critical error.</param>
        /// <param name="_dataAccessor">Gets data from a local database.</param>
        public ProjectListRetrieveLocal(IProjectUserListRetrieveLocal _userListRetriever, IProjectStorageChangeLocal _uploadAmountGetter, IProjectCheckLastTransferCriticalLocal _lastTransferCriticalGetter, LorraLix.DataAccess.IDataAccessor _dataAccessor)
        {
            this._userListRetriever=_userListRetriever;
            this._uploadAmountGetter=_uploadAmountGetter;
            this._lastTransferCriticalGetter=_lastTransferCriticalGetter;
            this._dataAccessor=_dataAccessor;
        }

        /// <summary>
        /// Gets list of projects from the local database.
        /// </summary>
        /// <returns>List of project models from the local database.</returns>
        public List<ProjectModel> GetProjects()
        {
            try
            {
                //  Request local project data.
                DataSet projectData = _dataAccessor.Retrieve(GetAllProjectsRequest());
                // When the query returns no tables or rows, this list is empty. The loop below is
                // then skipped and an empty list is returned.
                List<ProjectModel> allProjects = ProcessProject(projectData);

                foreach (ProjectModel thisModel in allProjects)
                {
                    //  Request local project user data.
                    List<ProjectUserModel> allProjectUsers = _userListRetriever.Retrieve(thisModel);
                    // AddRange appends rather than replaces, so users are added to whatever the
                    // freshly built model already holds.
                    thisModel.ProjectUsers.AddRange(allProjectUsers);

                    // Get total upload size.
                    thisModel.UploadAmount=_uploadAmountGetter.GetTotalSize(thisModel.ProjectUserToken);

                    //  Get last transfer critical data.
                    ProjectCriticalErrorModel lastCriticalError = _lastTransferCriticalGetter.LastTransferCriticalData(thisModel.ProjectUserToken);
                    thisModel.LastTransferCriticalError=lastCriticalError.IsCritical;
                    // When the last transfer was not critical, neither transfer amount is assigned
                    // and both keep the model's existing values.
                    if(thisModel.LastTransferCriticalError==true)
                    {
                        // IsUpload decides which side receives the amount. For example, IsCritical
                        // true, IsUpload false and TransferAmount 500 set DownloadTransferAmount
                        // to 500 and leave UploadTransferAmount untouched.
                        if(lastCriticalError.IsUpload==true)
                        {
                            thisModel.UploadTransferAmount=lastCriticalError.TransferAmount;
                        }
                        else
                        {
                            thisModel.DownloadTransferAmount=lastCriticalError.TransferAmount;
                        }
                    }
                }

                return allProjects;
            }
            catch
            {
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Gets list of projects from the local database.
        /// </summary>
        /// <returns>List of project models from the local database.</returns>
        public async Task<List<ProjectModel>> GetProjectsAsync()
        {
            try
            {
                // Like GetProjects, this path reads the last critical transfer for each project
                // and sets the matching transfer amount.
                List<ProjectModel> projectModel = ProcessProject(await _dataAccessor.RetrieveAsync(GetAllProjectsRequest()));

                // Each lookup is awaited before the next one starts. Projects are therefore
                // enriched one at a time, in the query's DisplayName order.
                foreach (ProjectModel thisModel in projectModel)
                {
                    // This is the same lookup chain as GetProjects: users, then upload size, then
                    // critical-transfer state, all keyed on this model.
                    List<ProjectUserModel> getUsers = await _userListRetriever.RetrieveAsync(thisModel);
                    thisModel.ProjectUsers.AddRange(getUsers);
                    thisModel.UploadAmount=await _uploadAmountGetter.GetTotalSizeAsync(thisModel.ProjectUserToken);

                    ProjectCriticalErrorModel lastCriticalError = await _lastTransferCriticalGetter.LastTransferCriticalDataAsync(thisModel.ProjectUserToken);
                    thisModel.LastTransferCriticalError=lastCriticalError.IsCritical;
                    if(thisModel.LastTransferCriticalError==true)
                    {
                        if(lastCriticalError.IsUpload==true)
                        {
                            thisModel.UploadTransferAmount=lastCriticalError.TransferAmount;
                        }
                        else
                        {
                            thisModel.DownloadTransferAmount=lastCriticalError.TransferAmount;
                        }
                    }
                }

                return projectModel;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds request for all projects.
        /// </summary>
        /// <returns>Data request.</returns>
        private LorraLix.DataAccess.DataRequest GetAllProjectsRequest()
        {
            try
            {
                // A row is returned only when its own MergeProjectID and HistoryProjectID are both
                // -1 and its ProjectType does not start with DELETE. The two self-joins fetch the
                // ProjectUserToken of any project whose MergeProjectID or HistoryProjectID equals
                // this row's ProjectID, giving NULL when none matches. The ORDER BY sets the order
                // of the returned list.
                return new LorraLix.DataAccess.DataRequest(@"                               
                    SELECT 
                        projects.ProjectUserToken,
                        projects.DisplayName,
                        projects.ProjectType,
                        projects.LocalRootFolder,
                        projects.Owner,
                        projects.SyncDownAvailable,
                        projects.RequireSyncDown,
                        projects.SendEmails,
                        mergeProjects.ProjectUserToken AS MergeProjectUserToken,
                        historyProjects.ProjectUserToken AS HistoryProjectUserToken,
                        projects.LastItemDownloadToken
                    FROM
                        zp_Projects AS projects
                        LEFT JOIN zp_Projects AS mergeProjects
                            ON mergeProjects.MergeProjectID = projects.ProjectID
                        LEFT JOIN zp_Projects AS historyProjects
                            ON historyProjects.HistoryProjectID = projects.ProjectID
                    WHERE
                        projects.MergeProjectID = -1
                        AND projects.HistoryProjectID = -1
                        AND projects.ProjectType NOT LIKE 'DELETE%'
                    ORDER BY
                        projects.DisplayName
                    ;");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Processes data from the local database into project models.
        /// </summary>
        /// <param name="projectData">Project data from the local database.</param>
        /// <returns>List of project models constructed from data.</returns>
        private List<ProjectModel> ProcessProject(DataSet projectData)
        {
            try
            {
                List<ProjectModel> newProjects = [];

                // The checks short-circuit left to right, so Tables[0] and its Rows are only
                // touched once a table is known to exist.
                if(projectData==null||projectData.Tables.Count==0||projectData.Tables[0].Rows.Count==0)
                    return newProjects;
                foreach(DataRow project in projectData.Tables[0].Rows)
                {
                    // Each column is read by name, so renaming a column in the query means
                    // renaming it here as well.
                    string displayName = project["DisplayName"].ToString();
                    if(displayName==null)
                        continue;

                    string localRootFolder = project["LocalRootFolder"].ToString();
                    if(localRootFolder==null)
                        continue;

                    string projectTypeName = project["ProjectType"].ToString();
                    if(projectTypeName==null)
                        continue;

                    // Owner is compared as text. Only "1" gives true, and any other value,
                    // including the empty string from a database null, gives false.
                    bool isOwner = project["Owner"].ToString()=="1";
                    string projectUserToken = project["ProjectUserToken"].ToString();
                    if(projectUserToken==null)
                        continue;

                    // SendEmails uses the same "1"-only rule as Owner.
                    bool sendEmails = project["SendEmails"].ToString()=="1";
                    // A non-numeric or empty value falls back to zero. For example, "1024" gives
                    // 1024, while "" gives 0.
                    if(!long.TryParse(project["SyncDownAvailable"].ToString(), out long getSyncDownAvailable))
                        getSyncDownAvailable=0;

                    // Only an exact, case-sensitive "File Transfer" maps to FileTransfer. Every
                    // other type name becomes Unity.
                    ProjectTypes projectType = projectTypeName=="File Transfer"
                                                ?ProjectTypes.FileTransfer
                                                :ProjectTypes.Unity;

                    // The last item download token stays as text and is passed through unparsed.
                    string lastItemDownloadToken = project["LastItemDownloadToken"].ToString();
                    if(lastItemDownloadToken==null)
                        continue;

                    // Users, upload size and critical-transfer state are not part of this query.
                    // GetProjects and GetProjectsAsync set them on each model after this list is
                    // returned.
                    newProjects.Add(new ProjectModel(
                            projectUserToken,
                            displayName,
                            projectType,
                            isOwner,
                            localRootFolder,
                            0,
                            getSyncDownAvailable,
                            sendEmails,
                            [],
                            lastItemDownloadToken,
                            false
                                ));
                }

                // The list keeps the row order of the query, minus any rows skipped above.
                return newProjects;
            }
            catch
            {
                throw;
            }
        }
    }
}
