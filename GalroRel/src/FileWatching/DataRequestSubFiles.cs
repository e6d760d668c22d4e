/*
 * Turns every file below a folder into database requests. It lists files recursively and records
 * each file's UTC last write time. It then drops files matched by folder-prefix, extension-suffix
 * or exact-path exclusion rules, all compared case-insensitively. For each remaining file it asks
 * the create and update request builders for requests. A file's create requests come directly
 * before its update requests in the returned list.
 */
using LorraLix.DataAccess;
using GalroRel.Models;

namespace GalroRel.FileWatching
{
    internal class DataRequestSubFiles : IDataRequestSubFiles
    {
        private readonly IDataRequestCreateFile createFile;
        private readonly IDataRequestUpdateFile updateFile;

        public DataRequestSubFiles(IDataRequestCreateFile _createFile, IDataRequestUpdateFile _updateFile)
        {
            createFile = _createFile;
            updateFile = _updateFile;
        }

        public List<DataRequest> GenerateRequests(ProjectData projectData, string parentPath, ExclusionRules exclusionRules)
        {
            //--Create the list of file requests to run against the SQLite database
            List<DataRequest> insertData = new List<DataRequest>();

            //--Get all files in the path base
            List<string> allFiles = new List<string>();

            // Any failure while listing the tree, such as a missing or inaccessible folder, ends
            // the scan with an empty list rather than an exception.
            try
            {
                //--Get all files
                allFiles = Directory.GetFiles(parentPath, "*", SearchOption.AllDirectories).ToList();
            }
            catch
            {
                return new List<DataRequest>();
            }

            if (allFiles.Count == 0)
            {
                return new List<DataRequest>();
            }

            //--Create the file objects
            List<FileData> newFiles = new List<FileData>();
            foreach (string thisFile in allFiles)
            {
                // A path too long for FileInfo skips just that file, while any other exception
                // still propagates to the caller.
                try
                {
                    FileInfo thisFileInfo = new FileInfo(thisFile);
                    // The UTC last write time is read once here and passed to both the create and
                    // update builders, so both requests carry the same date.
                    newFiles.Add(new FileData(thisFile, thisFileInfo.LastWriteTimeUtc, false));

                }
                catch (PathTooLongException)
                {
                }
            }

            //--Exclude folder rules
            newFiles.RemoveAll(testFile => exclusionRules.FolderRules.FirstOrDefault(thisExclude => testFile.filePath.StartsWith(thisExclude, StringComparison.OrdinalIgnoreCase)) != null);

            //--Exclude extension rules
            newFiles.RemoveAll(testFile => exclusionRules.ExtensionRules.FirstOrDefault(thisExclude => testFile.filePath.EndsWith(thisExclude, StringComparison.OrdinalIgnoreCase)) != null);

            //--Exclude file rules
            newFiles.RemoveAll(testFile => exclusionRules.FileRules.FirstOrDefault(thisExclude => testFile.filePath.Equals(thisExclude, StringComparison.OrdinalIgnoreCase)) != null);

            //--Generate the create file objects for the SQLite database
            foreach (FileData thisFile in newFiles)
            {
                //--Build the Create Requests
                insertData.AddRange(createFile.GenerateRequests(projectData, thisFile.filePath, thisFile.modifyDate));

                //--Build the update requests
                insertData.AddRange(updateFile.GenerateRequests(projectData, thisFile.filePath, thisFile.modifyDate));
            }

            // Each kept file adds whatever both builders return, so the list can be empty even
            // when files were found, for instance when every file was excluded.
            return insertData;
        }
    }
}
