/*
 * Carries five values describing one project removal: a project ID, an owner flag, merge and
 * history project IDs and a removal type. The constructor sets all of them together, and they are
 * read-only to other classes.
 */
namespace GalroRel
{
    internal class ProjectRemoveModel
    {
        public ProjectRemoveModel(
            string _projectID,
            bool _owner,
            string _mergeProjectID,
            string _historyProjectID,
            string _removalType)
        {
            ProjectID = _projectID;
            Owner = _owner;
            MergeProjectID = _mergeProjectID;
            HistoryProjectID = _historyProjectID;
            RemovalType = _removalType;
        }

        public string ProjectID { get; private set; }
        public bool Owner { get; private set; }
        public string MergeProjectID { get; private set; }
        public string HistoryProjectID { get; private set; }
        public string RemovalType { get; private set; }
    }
}
