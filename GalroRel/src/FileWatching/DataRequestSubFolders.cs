using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching
{
    /// <summary>
    /// Builds active-folder requests for every folder below a parent, skipping any folder whose
    /// full path starts with a folder exclusion rule.
    /// </summary>
    internal class DataRequestSubFolders : IDataRequestSubFolders
    {
        private readonly IDataRequestUpdateFolder updateFolder;

        public DataRequestSubFolders(IDataRequestUpdateFolder _updateFolder)
        {
            updateFolder = _updateFolder;
        }
        public List<DataRequest> GenerateRequests(ProjectData projectData, string parentPath, ExclusionRules exclusionRules)
        {
            try
            {
                //--Create the list of new folders to insert into the SQLite query
                List<DataRequest> folderInserts = new List<DataRequest>();

                //--Get all sub folders
                List<string> allFolders = Directory.GetDirectories(parentPath, "*", SearchOption.AllDirectories).ToList();

                //--Exclude Folder Rules
                allFolders.RemoveAll(testFolder => exclusionRules.FolderRules.FirstOrDefault(thisExclude => testFolder.StartsWith(thisExclude, StringComparison.OrdinalIgnoreCase)) != null);

                //--Generate the new folder inserts for the SQLite database
                foreach (string thisFolder in allFolders)
                {
                    // Every folder is marked "Active" whatever its earlier status, which brings
                    // back folders that were marked deleted.
                    folderInserts.AddRange(updateFolder.GenerateRequests(projectData, thisFolder, "Active"));
                }

                return folderInserts;
            }
            catch
            {
                // Unlike the file scan, errors listing folders reach the caller.
                throw;
            }
        }
    }
}
