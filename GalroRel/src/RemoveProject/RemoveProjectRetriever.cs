/*
 * Finds projects waiting to be removed. Retrieve runs one query for projects whose ProjectType
 * starts with DELETE and whose SuspendWatcherEnd equals the fixed value in the query. The query
 * joins each such project to the project naming it as merge parent and to the one naming it as
 * history parent, and each result row is mapped to a ProjectRemoveModel.
 */
using LorraLix.DataAccess;

namespace GalroRel.RemoveProject;

internal class RemoveProjectRetriever : IRemoveProjectRetriever
{
    #region Properties
    private readonly IDataAccessor dataAccessor;
    #endregion

    #region Constructors
    public RemoveProjectRetriever(IDataAccessor _dataAccessor)
    {
        this.dataAccessor = _dataAccessor;
    }
    #endregion

    #region IRemoveProjectRetriever methods
    public List<ProjectRemoveModel> Retrieve()
    {
        try
        {
            List<ProjectRemoveModel> projects = new List<ProjectRemoveModel>();

            // The LEFT JOINs keep a root that has no merge or history project. If several projects
            // point at the same root, the root appears once per combination and is returned more
            // than once.
            string query = @"
                    SELECT
                        root.ProjectID AS ProjectID,
                        root.Owner,
                        merge.ProjectID as MergeProjectID,
                        history.ProjectID AS HistoryProjectID,
                        root.ProjectType AS RemovalType
                    FROM
                        zp_Projects AS root
                        LEFT JOIN zp_Projects AS merge
                            ON merge.MergeProjectID = root.ProjectID
                        LEFT JOIN zp_Projects AS history
                            ON history.HistoryProjectID = root.ProjectID
                    WHERE
                        root.ProjectType LIKE 'DELETE%'
                        AND root.SuspendWatcherEnd = '1900-01-01 00:00:00.000'
                    ;";

            var results = this.dataAccessor.Retrieve(new DataRequest(query));
            // Only the first table of the result is read, and it must exist.
            foreach (System.Data.DataRow row in results.Tables[0]!.Rows)
            {
                //add in the project to be removed
                string? projectID = row["ProjectID"].ToString();
                if (projectID != null)
                {
                    string? _ownerStr = row["Owner"].ToString();
                    if (_ownerStr != null)
                    {
                        // Owner is true only for the exact text 1; any other value, such as 0,
                        // gives false.
                        bool owner = (_ownerStr == "1");

                        string? mergeProjectID = row["MergeProjectID"].ToString();
                        if (mergeProjectID != null)
                        {
                            string? historyProjectID = row["HistoryProjectID"].ToString();
                            if (historyProjectID != null)
                            {
                                string? removalType = row["RemovalType"].ToString();
                                if (removalType != null)
                                {
                                    // RemovalType carries the full ProjectType text, which starts
                                    // with DELETE.
                                    projects.Add(new ProjectRemoveModel(projectID, owner, mergeProjectID, historyProjectID, removalType));
                                }
                            }
                        }
                    }
                }
            }

            return projects;
        }
        catch
        {
            throw;
        }
    }
    #endregion
}
